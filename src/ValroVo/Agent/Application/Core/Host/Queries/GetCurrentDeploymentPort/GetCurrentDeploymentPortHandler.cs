/*
 * Answers the port query from the host manager. When the host is online it returns the port the
 * host is listening on; otherwise it returns a default-constructed result. Nothing is awaited, so
 * both paths return already-completed tasks.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using OneOf;
using ValroVo.Agent.Domain.Core.Common.Repositories;
using ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;
using ValroVo.Agent.Domain.Core.Host.Services;
using ValvaZo.Agent.Application.Core.Common.Dtos;

namespace ValroVo.Agent.Application.Core.Host.Queries.GetCurrentDeploymentPort;

/// <summary>
///     Fetch ValroVo Current Deployment instance port
/// </summary>
public class GetCurrentDeploymentPortHandler : IRequestHandler<GetCurrentDeploymentPortQuery,
    OneOf<int?, ErrorMessage>>
{
    private readonly IHostManager _hostManager;
    private readonly ILogger<GetCurrentDeploymentPortHandler> _logger;

    public GetCurrentDeploymentPortHandler(IHostManager hostManager,
        ILogger<GetCurrentDeploymentPortHandler> logger)
    {
        _hostManager = hostManager;
        _logger = logger;
    }

    public Task<OneOf<int?, ErrorMessage>> Handle(GetCurrentDeploymentPortQuery request,
        CancellationToken cancellationToken)
    {
        _logger.LogInformation("Query de busca de Current Deployment Port recebida: {NewLine}{@Request}",
            Environment.NewLine, request);

        // The offline result is a default-constructed OneOf rather than one built from an
        // ErrorMessage, and no ErrorMessage is produced on either path.
        if (!_hostManager.IsOnline) return Task.FromResult(new OneOf<int?, ErrorMessage>());

        var currentDeploymentPort = _hostManager.ListeningPort;

        return Task.FromResult<OneOf<int?, ErrorMessage>>(currentDeploymentPort);
    }
}
