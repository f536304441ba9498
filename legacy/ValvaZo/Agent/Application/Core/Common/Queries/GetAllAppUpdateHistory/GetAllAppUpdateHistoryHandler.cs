/*
 * Answers a request for an application's update history. The handler logs the incoming query as
 * indented JSON and asks the repository for that application's entries, passing a count of 50. It
 * then maps each entry to AppUpdateHistoryResource with Mapster. A null repository result becomes
 * an ErrorMessage instead of a list, so callers must handle both OneOf branches.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using OneOf;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Domain.Core.Common;
using ValvaZo.Agent.Domain.Core.Common.Repositories;
using LinqKit;
using Mapster;

namespace ValvaZo.Agent.Application.Core.Common.Queries.GetAllAppUpdateHistory
{
    public class GetAllAppUpdateHistoryHandler : IRequestHandler<GetAllAppUpdateHistoryQuery, OneOf<IEnumerable<AppUpdateHistoryResource>, ErrorMessage>>
    {
        #region [ Fields ]
        private readonly IAppUpdateHistoryRepository _appUpdateHistoryRepository;
        private readonly ILogger<GetAllAppUpdateHistoryHandler> _logger;
        #endregion

        public GetAllAppUpdateHistoryHandler(
            IAppUpdateHistoryRepository appUpdateHistoryRepository,
            ILogger<GetAllAppUpdateHistoryHandler> logger)
        {
            _appUpdateHistoryRepository = appUpdateHistoryRepository;
            _logger = logger;
        }

        public async Task<OneOf<IEnumerable<AppUpdateHistoryResource>, ErrorMessage>> Handle(GetAllAppUpdateHistoryQuery request, CancellationToken cancellationToken)
        {
            // The whole query is serialized into the log message, after a line break, through the
            // {0}{1} placeholders.
            _logger.LogInformation("Query de busca das últimas buscas por atualizações recebida: {0}{1}",
                System.Environment.NewLine, JsonConvert.SerializeObject(request, Formatting.Indented));

            var appUpdateHistory = await _appUpdateHistoryRepository.GetTopByApplicationAsync(50, request.Application, cancellationToken);

            // Only null counts as missing; an empty sequence passes through and returns an empty
            // list.
            if(appUpdateHistory is null)
            {
                return new ErrorMessage
                {
                    Code = "get-latest-updates-history",
                    Message = "Não foi localizado um histórico de atualização salvo na base de dados!"
                };
            }

            // ToList runs the mapping now, before the result leaves the handler.
            return appUpdateHistory
                        .Select(queryResult => queryResult.Adapt<AppUpdateHistoryResource>())
                        .ToList();
        }
    }
}
