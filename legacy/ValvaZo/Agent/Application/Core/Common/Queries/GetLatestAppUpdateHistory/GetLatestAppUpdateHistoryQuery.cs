/*
 * Fetches the most recent update-history record stored for an application and returns it as an
 * AppUpdateHistoryResource. It returns an ErrorMessage with code "get-latest-update-search" when
 * nothing is stored. Which record counts as latest is decided inside the repository's
 * GetLatestByApplicationAsync, not here. The record is turned into the resource by Mapster, so the
 * two types must keep matching member names for values to carry over.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mapster;
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Domain.Core.Common;
using ValvaZo.Agent.Domain.Core.Common.Repositories;
using ValvaZo.Agent.Domain.Core.Common.ValueObjects;

namespace ValvaZo.Agent.Application.Core.Common.Queries.GetLatestAppUpdateHistory;

/// <summary>
/// This query returns only the latest history entry for the given application.
/// </summary>
public record GetLatestAppUpdateHistoryQuery(ApplicationName Application) : IRequest<OneOf<AppUpdateHistoryResource, ErrorMessage>>;

public class GetLatestAppUpdateHistoryHandler : IRequestHandler<GetLatestAppUpdateHistoryQuery, OneOf<AppUpdateHistoryResource, ErrorMessage>>
{
    private readonly IAppUpdateHistoryRepository _appUpdateHistoryRepository;
    private readonly ILogger<GetLatestAppUpdateHistoryHandler> _logger;

    public GetLatestAppUpdateHistoryHandler(IAppUpdateHistoryRepository appUpdateHistoryRepository, ILogger<GetLatestAppUpdateHistoryHandler> logger)
    {
        _appUpdateHistoryRepository = appUpdateHistoryRepository;
        _logger = logger;
    }

    public async Task<OneOf<AppUpdateHistoryResource, ErrorMessage>> Handle(GetLatestAppUpdateHistoryQuery request,
        CancellationToken cancellationToken)
    {
        // The whole query, including the application name, is serialized as indented JSON onto a
        // new line of the log entry.
        _logger.LogInformation("Query de busca da última busca de atualizações recebida: {0}{1}",
            Environment.NewLine, JsonConvert.SerializeObject(request, Formatting.Indented));
        
        AppUpdateHistory? latest = await _appUpdateHistoryRepository.GetLatestByApplicationAsync(request.Application, 
            cancellationToken);

        // No history yet is reported as an error result rather than as an empty resource.
        if(latest is null)
        {
            return new ErrorMessage()
            {
                Code = "get-latest-update-search",
                Message = "Não foi localizado um histórico de atualização salvo na base de dados!"
            };
        }

        // Adapt builds a new AppUpdateHistoryResource and copies members whose names match those
        // on AppUpdateHistory.
        return latest.Adapt<AppUpdateHistoryResource>();
    }
}
