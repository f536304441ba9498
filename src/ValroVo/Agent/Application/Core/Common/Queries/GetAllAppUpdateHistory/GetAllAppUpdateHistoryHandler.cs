/*
 * Answers a request for an application's update history by asking the repository for up to 50
 * entries for that application. It maps each entry to AppUpdateHistoryResource with Mapster and
 * returns them as a list. An ErrorMessage is returned only when the repository gives back null.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using OneOf;
using ValroVo.Agent.Application.Core.Common.Dtos;
using ValroVo.Agent.Domain.Core.Common;
using ValroVo.Agent.Domain.Core.Common.Repositories;
using Mapster;
using ValvaZo.Agent.Application.Core.Common.Dtos;

namespace ValroVo.Agent.Application.Core.Common.Queries.GetAllAppUpdateHistory
{
    public class GetAllAppUpdateHistoryHandler : IRequestHandler<GetAllAppUpdateHistoryQuery, OneOf<IEnumerable<AppUpdateHistoryResource>, ErrorMessage>>
    {
        private readonly IAppUpdateHistoryRepository _appUpdateHistoryRepository;
        private readonly ILogger<GetAllAppUpdateHistoryHandler> _logger;

        public GetAllAppUpdateHistoryHandler(IAppUpdateHistoryRepository appUpdateHistoryRepository, ILogger<GetAllAppUpdateHistoryHandler> logger)
        {
            _appUpdateHistoryRepository = appUpdateHistoryRepository;
            _logger = logger;
        }

        public async Task<OneOf<IEnumerable<AppUpdateHistoryResource>, ErrorMessage>> Handle(GetAllAppUpdateHistoryQuery request, CancellationToken cancellationToken)
        {
            // The request is passed as a structured property, so its fields can appear in the log
            // entry next to the message.
            _logger.LogInformation("Query de busca das últimas buscas por atualizações recebida: {NewLine}{@Request}", Environment.NewLine, request);

            // The limit of 50 caps how many history entries one call can return, whatever the
            // repository holds.
            var queryResult = await _appUpdateHistoryRepository.GetTopByApplicationAsync(
                limit: 50,
                application: request.Application,
                cancellationToken);

            // Only null takes this path; an empty sequence passes through and becomes an empty
            // list, which is still a success.
            if (queryResult == null)
            {
                return new ErrorMessage() { 
                    Code = "get-latest-updates-history", 
                    Message = "Não foi localizado um histórico de atualização salvo na base de dados!" 
                };
            }

            // ToList runs the mapping here, so the caller gets a filled list rather than a
            // deferred query.
            return queryResult.Select(item => item.Adapt<AppUpdateHistoryResource>()).ToList();
        }
    }
}
