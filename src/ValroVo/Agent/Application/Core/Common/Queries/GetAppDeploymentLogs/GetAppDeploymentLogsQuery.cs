using MediatR;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;

namespace ValroVo.Agent.Application.Core.Common.Queries.GetAppDeploymentLogs;

/// <summary>
/// Uma implementação concreta da classe <see cref="IRequest{TResponse}"/> que representa uma busca do
/// descrito de arquivo a partir do id de um deployment
/// </summary>
public record GetAppDeploymentLogsQuery(Guid DeploymentId) : IRequest<OneOf<string, ErrorMessage>>;
