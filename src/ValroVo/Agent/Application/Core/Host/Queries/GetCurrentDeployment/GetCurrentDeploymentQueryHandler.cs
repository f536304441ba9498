/*
 * Answers the current-deployment query from the host manager's in-memory state. When the host is
 * online, its current deployment is mapped with Mapster into an AppDeploymentResource; otherwise
 * the result holds a null resource.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using OneOf;
using Mapster;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValroVo.Agent.Application.Core.Common.Dtos;
using ValroVo.Agent.Domain.Core.Host.Services;

namespace ValroVo.Agent.Application.Core.Host.Queries.GetCurrentDeployment;

/// <summary>
///     Fetch ValroVo Current Deployment instance
/// </summary>
public class GetCurrentDeploymentQueryHandler : IRequestHandler<GetCurrentDeploymentQuery,
    OneOf<AppDeploymentResource, ErrorMessage>>
{
    private readonly IHostManager _hostManager;
    private readonly ILogger<GetCurrentDeploymentQueryHandler> _logger;

    public GetCurrentDeploymentQueryHandler(IHostManager hostManager,
        ILogger<GetCurrentDeploymentQueryHandler> logger)
    {
        _hostManager = hostManager;
        _logger = logger;
    }

    public Task<OneOf<AppDeploymentResource, ErrorMessage>> Handle(GetCurrentDeploymentQuery request,
        CancellationToken cancellationToken)
    {
        _logger.LogInformation("Query de busca de CurrentDeployment recebida: {NewLine}{@Request}",
            Environment.NewLine, request);

        // Offline is not reported as an ErrorMessage: callers get the resource branch carrying
        // null, so they must check the value itself.
        if (!_hostManager.IsOnline) 
            return Task.FromResult<OneOf<AppDeploymentResource, ErrorMessage>>((AppDeploymentResource)null!);

        var currentDeployment = _hostManager.CurrentDeploy;
        // Mapster maps members by name, so the resource's fields are filled from like-named
        // members of the deployment.
        var currentDeploymentResource = currentDeployment.Adapt<AppDeploymentResource>();

        return Task.FromResult<OneOf<AppDeploymentResource, ErrorMessage>>(currentDeploymentResource);
    }
}
