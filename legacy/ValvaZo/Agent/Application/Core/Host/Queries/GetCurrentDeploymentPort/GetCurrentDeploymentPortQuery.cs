/*
 * MediatR query for the host's listening port, answered as a nullable int.
 */
using MediatR;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;

namespace ValvaZo.Agent.Application.Core.Host.Queries.GetCurrentDeploymentPort
{
    public record GetCurrentDeploymentPortQuery() : IRequest<OneOf<int?, ErrorMessage>>;
}
