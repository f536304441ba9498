using MediatR;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValroVo.Agent.Application.Core.Common.Dtos;

namespace ValroVo.Agent.Application.Core.Host.Queries.GetCurrentDeployment;

/// <summary>
///     Fetch ValroVo Current Deployment instance
/// </summary>
public record GetCurrentDeploymentQuery : IRequest<OneOf<AppDeploymentResource, ErrorMessage>>;
