using Mapster;
using MediatR;
using Microsoft.Extensions.Logging;
using OneOf;
using ValroVo.Agent.Application.Core.Common.Dtos;
using ValroVo.Agent.Domain.Core.Common.Repositories;
using ValvaZo.Agent.Application.Core.Common.Dtos;

namespace ValroVo.Agent.Application.Core.Common.Queries.GetLatestAppUpdateHistory;

/// <summary>
/// Uma implementação concreta da classe <see cref="IRequestHandler{TRequest,TResponse}"/> que representa
/// uma querió para buscar o ultimo histórico de atualização
/// </summary>
/// <remarks>
/// Cria uma instancia da classe
/// </remarks>
public class GetLatestAppUpdateHistoryHandler(IAppUpdateHistoryRepository appUpdateHistoryRepository, 
    ILogger<GetLatestAppUpdateHistoryHandler> logger) : IRequestHandler<GetLatestAppUpdateHistoryQuery, OneOf<AppUpdateHistoryResource, ErrorMessage>>
{
    /// <inheritdoc/>
    public async Task<OneOf<AppUpdateHistoryResource, ErrorMessage>> Handle(GetLatestAppUpdateHistoryQuery request, CancellationToken cancellationToken)
    {
        logger.LogInformation("Query de busca da última busca de atualizações recebida: {NewLine}{@Request}", Environment.NewLine, request);
        
        // Only the most recent entry for the requested application is fetched.
        var entity = await appUpdateHistoryRepository.GetLatestByApplicationAsync(request.Application, cancellationToken);

        // A missing history is reported as an error value instead of an exception or an empty
        // resource.
        if (entity == null)
        {
            return new ErrorMessage
            {
                Code = "get-latest-update-search",
                Message = "Não foi localizado um histórico de atualização salvo na base de dados!"
            };
        }

        // Mapster maps properties by name, so renaming a field on either side silently leaves it
        // unset.
        return entity.Adapt<AppUpdateHistoryResource>();
    }
}
