/*
 * Answers the current-deployment query from the injected host manager's state and does no I/O. It
 * logs the incoming request and then checks whether the host is online. If it is offline, the
 * answer is the resource case holding null. If it is online, the host's current deploy is mapped
 * into an AppDeploymentResource. No branch produces the ErrorMessage case, and the handler works
 * synchronously, wrapping each result in a completed task.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using OneOf;
using ValroVo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValroVo.Agent.Domain.Core.Host.Services;
using Mapster;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ValroVo.Agent.Application.Core.Host.Queries.GetCurrentDeployment
{
    public class GetCurrentDeploymentQueryHandler : IRequestHandler<GetCurrentDeploymentQuery, OneOf<AppDeploymentResource, ErrorMessage>>
    {
        private readonly IHostManager _hostManager;
        private readonly ILogger<GetCurrentDeploymentQueryHandler> _logger;

        public GetCurrentDeploymentQueryHandler(IHostManager hostManager, ILogger<GetCurrentDeploymentQueryHandler> logger)
        {
            _hostManager = hostManager;
            _logger = logger;
        }

        public Task<OneOf<AppDeploymentResource, ErrorMessage>> Handle(GetCurrentDeploymentQuery request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Query de busca de CurrentDeployment recebida: {NewLine}{@Request}", Environment.NewLine, request);

            // When the host is offline, the null cast selects the AppDeploymentResource case of
            // the OneOf, so callers see "no deployment" rather than an error.
            if (!_hostManager.IsOnline) return Task.FromResult<OneOf<AppDeploymentResource, ErrorMessage>>((AppDeploymentResource)null);

            // Mapster's Adapt builds a new AppDeploymentResource by copying matching members from
            // CurrentDeploy.
            return Task.FromResult<OneOf<AppDeploymentResource, ErrorMessage>>(_hostManager.CurrentDeploy.Adapt<AppDeploymentResource>());
        }
    }
}
