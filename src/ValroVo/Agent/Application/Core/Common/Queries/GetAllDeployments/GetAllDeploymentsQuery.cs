/*
 * MediatR request for all deployments; a null Application means no filter.
 */
using MediatR;
using OneOf;
using ValroVo.Agent.Application.Core.Common.Dtos;
using ValroVo.Agent.Domain.Core.Common.ValueObjects;
using ValvaZo.Agent.Application.Core.Common.Dtos;

namespace ValroVo.Agent.Application.Core.Common.Queries.GetAllDeployments
{
    public record GetAllDeploymentsQuery() : IRequest<IEnumerable<AppDeploymentResource>>
    {
        public ApplicationName? Application { get; set; }
    }
}
