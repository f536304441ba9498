/*
 * MediatR handler that checks whether the license server is reachable by opening a TCP connection
 * to the host and port carried in the query and closing it at once. A successful connect maps to
 * true. Any exception thrown while connecting is logged and mapped to an ErrorMessage whose
 * DetailedMessage holds the full chain of exception messages.
 */
using MediatR;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using OneOf;
using System.Net.Sockets;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Application.Core.HostSettings.Queries.GetLicenseServiceIsAvaliable;
using ValvaZo.Agent.CrossCutting.Core;

namespace ValroVo.Agent.Application.Core.HostSettings.Queries.GetLicenseServiceIsAvaliable
{
    public class GetLicenseServiceIsAvailableHandler : IRequestHandler<GetLicenseServiceIsAvailableQuery, OneOf<bool, ErrorMessage>>
    {
        private readonly IStringLocalizer<Messages> _localizer;
        private readonly ILogger<GetLicenseServiceIsAvailableHandler> _logger;

        public GetLicenseServiceIsAvailableHandler(IStringLocalizer<Messages> localizer,
                                      ILogger<GetLicenseServiceIsAvailableHandler> logger)
        {
            _localizer = localizer;
            _logger = logger;
        }

        public Task<OneOf<bool, ErrorMessage>> Handle(GetLicenseServiceIsAvailableQuery request, CancellationToken cancellationToken)
        {
            // Only the host, port and federal id are logged, passed as an anonymous object so the
            // structured logger records each field.
            _logger.LogInformation("Query de verificação se License Server do Host esta online: {@Request}", new { request.LicenseServerSettingsResource.HostName, request.LicenseServerSettingsResource.Port, request.LicenseServerSettingsResource.FederalId });

            try
            {
                // The constructor connects synchronously, so the call blocks until the connection
                // succeeds or fails; a null Port is passed as 0.
                TcpClient tcp = new(request.LicenseServerSettingsResource.HostName, request.LicenseServerSettingsResource.Port.GetValueOrDefault());
                tcp.Close();

                return Task.FromResult((OneOf<bool, ErrorMessage>)(true));
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Falha no teste de conexão ao License Server");

                return Task.FromResult((OneOf<bool, ErrorMessage>)(new ErrorMessage
                {
                    Code = "is-online.license-server-host-error",
                    Message = _localizer.GetString(Messages.license_server_is_not_avalilable),
                    DetailedMessage = ex.GetAllMessages()
                }));
            }

        }
    }
}
