/*
 * Builds a LinqKit filter over AppDeployment, narrowing it to one application when the query names
 * one. It passes the filter to the deployment repository and maps each result to
 * AppDeploymentResource with Mapster. No error branch exists, so a request with no matches yields
 * an empty list.
 */
using LinqKit;
using MediatR;
using Microsoft.Extensions.Logging;
using ValroVo.Agent.Application.Core.Common.Dtos;
using ValroVo.Agent.Domain.Core.Common;
using ValroVo.Agent.Domain.Core.Common.Repositories;
using Mapster;

namespace ValroVo.Agent.Application.Core.Common.Queries.GetAllDeployments
{
    public class GetAllDeploymentsHandler : IRequestHandler<GetAllDeploymentsQuery, IEnumerable<AppDeploymentResource>>
    {
        private readonly IDeploymentRepository _deployments;
        private readonly ILogger<GetAllDeploymentsHandler> _logger;

        public GetAllDeploymentsHandler(IDeploymentRepository deployments, ILogger<GetAllDeploymentsHandler> logger)
        {
            _deployments = deployments;
            _logger = logger;
        }
        public async Task<IEnumerable<AppDeploymentResource>> Handle(GetAllDeploymentsQuery request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Query de busca de por todos deployments recebida: {NewLine}{@Request}", Environment.NewLine, request);
            
            // Starting from an always-true predicate means that when no application is given, the
            // filter keeps every deployment.
            var predicate = PredicateBuilder.New<AppDeployment>(true);

            // Application is nullable; only a set value adds the equality clause, which is
            // combined with And.
            if (request.Application.HasValue)
            {
                predicate = predicate.And(x => x.Application == request.Application.Value);
            }

            var queryResult = await _deployments.GetAllAsync(predicate, cancellationToken);

            // Mapping and ToList run before returning, so the mapped list is built inside this
            // handler.
            return queryResult.Select(item => item.Adapt<AppDeploymentResource>()).ToList();
        }
    }
}
