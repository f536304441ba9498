using MediatR;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;

namespace ValroVo.Agent.Application.Core.Common.Queries.GetAppDeploymentLogsPath;

/// <summary>
/// Uma implementação concreta da classe <see cref="IRequest{TResponse}"/> que representa uma busca do
/// caminho dos logs a partir do id de um deployment
/// </summary>
public record GetAppDeploymentLogsPathQuery(Guid DeploymentId) : IRequest<OneOf<string, ErrorMessage>>;
