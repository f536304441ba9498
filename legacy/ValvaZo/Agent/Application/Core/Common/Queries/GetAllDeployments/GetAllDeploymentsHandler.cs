/*
 * Lists stored deployments, optionally narrowed to one application. The handler logs the query,
 * builds a LinqKit predicate, passes it to the deployment repository, and adapts each returned
 * AppDeployment to AppDeploymentResource with Mapster. Unlike the history query, it has no error
 * branch, so an empty repository result yields an empty list.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Domain.Core.Common;
using ValvaZo.Agent.Domain.Core.Common.Repositories;
using LinqKit;
using Mapster;

namespace ValvaZo.Agent.Application.Core.Common.Queries.GetAllDeployments
{
    public class GetAllDeploymentsHandler : IRequestHandler<GetAllDeploymentsQuery, IEnumerable<AppDeploymentResource>>
    {
        #region [ Fields ]
        private readonly IDeploymentRepository _deployments;
        private readonly ILogger<GetAllDeploymentsHandler> _logger;
        #endregion
        public GetAllDeploymentsHandler(
            IDeploymentRepository deployments,
            ILogger<GetAllDeploymentsHandler> logger)
        {
            _deployments = deployments;
            _logger = logger;
        }

        public async Task<IEnumerable<AppDeploymentResource>> Handle(GetAllDeploymentsQuery request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Query de busca de por todos deployments recebida: {0}{1}",
                System.Environment.NewLine, JsonConvert.SerializeObject(request, Formatting.Indented));

            // PredicateBuilder.New(true) starts as a match-all predicate until the
            // first And, so no filter means every deployment.
            var preconditions = PredicateBuilder.New<AppDeployment>(true);

            // With Application unset, the predicate stays match-all. When it is set, And adds an
            // equality test, so only deployments of that application come back.
            if(request.Application.HasValue)
            {
                preconditions = preconditions.And(x => x.Application == request.Application.Value);
            }

            var queryResult = await _deployments.GetAllAsync(preconditions, cancellationToken);
            var result = new List<AppDeploymentResource>();

            // Each item is copied into a new list, so the returned sequence is fully materialized.
            foreach(var item in queryResult)
            {
                result.Add(item.Adapt<AppDeploymentResource>());
            }

            return result;
        }
    }
}
