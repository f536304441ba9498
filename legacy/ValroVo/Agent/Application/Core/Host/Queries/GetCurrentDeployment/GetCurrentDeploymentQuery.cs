/*
 * Defines a parameterless MediatR request that asks for the current deployment and is answered
 * with either a deployment resource or an error message.
 */
using MediatR;
using OneOf;
using ValroVo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Application.Core.Common.Dtos;

namespace ValroVo.Agent.Application.Core.Host.Queries.GetCurrentDeployment
{
    public record GetCurrentDeploymentQuery : IRequest<OneOf<AppDeploymentResource, ErrorMessage>>
    {
    }
}
