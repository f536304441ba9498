/*
 * Answers the MediatR query for the deployment the host is currently running, mapped with Mapster
 * to an AppDeploymentResource. The request is logged as indented JSON. Because no step awaits
 * anything, the handler returns an already finished task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mapster;
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Application.Core.Host.Queries.GetCurrentDeploymentSettings;
using ValvaZo.Agent.Domain.Core.Host.Services;

namespace ValvaZo.Agent.Application.Core.Host.Queries.GetCurrentDeployment
{
    public record GetCurrentDeploymentQuery() : IRequest<OneOf<AppDeploymentResource, ErrorMessage>>;

    public class GetCurrentDeploymentQueryHandler : IRequestHandler<GetCurrentDeploymentQuery, OneOf<AppDeploymentResource, ErrorMessage>>
    {
        private readonly IHostManager _hostManager;
        private readonly ILogger<GetCurrentDeploymentQueryHandler> _logger;

        public GetCurrentDeploymentQueryHandler(
            IHostManager hostManager,
            ILogger<GetCurrentDeploymentQueryHandler> logger)
        {
            _hostManager = hostManager;
            _logger = logger;
        }

        public Task<OneOf<AppDeploymentResource, ErrorMessage>> Handle(
            GetCurrentDeploymentQuery request,
            CancellationToken cancellationToken)
        {
            _logger.LogInformation("Query de busca de CurrentDeployment recebida: {0}{1}",
                Environment.NewLine,
                JsonConvert.SerializeObject(request, Formatting.Indented));

            // An offline host is not treated as an error. The null is cast to
            // AppDeploymentResource so that OneOf picks the resource branch, and callers receive
            // success with a null value.
            if (!_hostManager.IsOnline)
            {
                return Task.FromResult<OneOf<AppDeploymentResource, ErrorMessage>>((AppDeploymentResource)null);
            }

            // Mapster builds a new AppDeploymentResource from the host manager's current
            // deployment, matching members by name.
            var response = _hostManager
                ?.CurrentDeploy
                .Adapt<AppDeploymentResource>();
            return Task.FromResult<OneOf<AppDeploymentResource, ErrorMessage>>(response);
        }
    }
}
