/*
 * Checks whether the license server is reachable by opening a TCP connection to the IP and port in
 * the request settings. Success gives Unit. Any failure is logged and turned into a
 * UserFriendlyException with a localized message and the collected exception text, so callers
 * learn of an unreachable server only through the exception.
 */
using MediatR;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using ValroVo.Agent.Domain.Core.Common.Exceptions;
using ValroVo.Agent.Domain.Core.Common.Helpers;
using ValroVo.Agent.Domain.Core.HostSettings.Services;
using System;
using System.Threading;
using System.Threading.Tasks;
using ValvaZo.Agent.CrossCutting.Core;

namespace ValroVo.Agent.Application.Core.HostSettings.Queries.GetLicenseServerIsAvailable;

public class GetLicenseServerIsAvailableHandler(
    IStringLocalizer<Messages> localizer,
    ITcpClientWrapper tcpClientWrapper,
    ILogger<GetLicenseServerIsAvailableHandler> logger) : IRequestHandler<GetLicenseServerIsAvailableQuery, Unit>
{
    private readonly IStringLocalizer<Messages> _localizer = localizer;
    private readonly ITcpClientWrapper _tcpClientWrapper = tcpClientWrapper;
    private readonly ILogger<GetLicenseServerIsAvailableHandler> _logger = logger;

    public Task<Unit> Handle(GetLicenseServerIsAvailableQuery request, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Query de verificação se License Server do Host esta online: {@Request}", new
        {
            request.Settings.ServerIp,
            request.Settings.ServerPort,
            request.Settings.Cnpj
        });

        try
        {
            // A missing port becomes 0, so the connect attempt still runs and any failure goes to
            // the catch below.
            _tcpClientWrapper.Connect(request.Settings.ServerIp, request.Settings.ServerPort ?? 0);

            // Connect is synchronous, so the finished task is wrapped with Task.FromResult.
            return Task.FromResult(Unit.Value);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Falha no teste de conexão ao License Server");

            // The original exception is not rethrown, only its messages are kept in
            // DetailedMessage.
            throw new UserFriendlyException(
                "get-license-server-is-available.license-server-host-error",
                _localizer.GetString(Messages.LicenseServerIsNotAvailable))
            {
                DetailedMessage = ExceptionHelpers.GetAllMessages(ex)
            };
        }
    }
}
