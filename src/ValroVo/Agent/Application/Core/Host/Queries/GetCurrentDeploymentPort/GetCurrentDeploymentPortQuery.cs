/*
 * Request for the host's listening port, or an error message.
 */
using MediatR;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;

namespace ValroVo.Agent.Application.Core.Host.Queries.GetCurrentDeploymentPort;

public record GetCurrentDeploymentPortQuery : IRequest<OneOf<int?, ErrorMessage>>;
