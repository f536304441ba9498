/*
 * Requests the deployment list. Leaving Application null asks GetAllDeploymentsHandler for every
 * deployment, and setting it filters to that application.
 */
using MediatR;
using System.Collections.Generic;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Domain.Core.Common;
using ValvaZo.Agent.Domain.Core.Common.ValueObjects;

namespace ValvaZo.Agent.Application.Core.Common.Queries.GetAllDeployments
{
    public record GetAllDeploymentsQuery : IRequest<IEnumerable<AppDeploymentResource>>
    {
        public ApplicationName? Application { get; set; }
    }
}
