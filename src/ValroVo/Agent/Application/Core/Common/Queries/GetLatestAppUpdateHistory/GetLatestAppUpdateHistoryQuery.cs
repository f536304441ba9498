using ValvaZo.Agent.Application.Core.Common.Dtos;
using MediatR;
using OneOf;
using ValroVo.Agent.Application.Core.Common.Dtos;
using ValroVo.Agent.Domain.Core.Common.ValueObjects;

namespace ValroVo.Agent.Application.Core.Common.Queries.GetLatestAppUpdateHistory;

/// <summary>
/// Uma implementação concreta da classe <see cref="IRequest{TResponse}"/> que representa uma busca do
/// último histórico de atualização por aplicação
/// </summary>
/// <param name="Application">A aplicação cujo histórico de atualização será buscado</param>
public record GetLatestAppUpdateHistoryQuery(ApplicationName Application) 
    : IRequest<OneOf<AppUpdateHistoryResource, ErrorMessage>>;
