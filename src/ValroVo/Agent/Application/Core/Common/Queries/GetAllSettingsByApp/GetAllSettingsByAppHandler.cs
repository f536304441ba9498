/*
 * Loads an application's settings as key/value pairs from the settings repository. It then hands
 * that dictionary to the anonymizer and returns the anonymizer's output, not the repository
 * result. The order matters: the anonymizer can only act on data that has already been loaded.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using ValroVo.Agent.Domain.Core.Common.Repositories;
using ValroVo.Agent.Domain.Core.Common.Services;
namespace ValroVo.Agent.Application.Core.Common.Queries.GetAllSettingsByApp
{
    public class GetAllSettingsByAppHandler : IRequestHandler<GetAllSettingsByAppQuery, IDictionary<string, string>>
    {
        private readonly IAppSettingsAnonymizer _anonymizer;
        private readonly IAppSettingsRepository _repository;
        private readonly ILogger<GetAllSettingsByAppHandler> _logger;

        public GetAllSettingsByAppHandler(
            IAppSettingsAnonymizer anonymizer,
            IAppSettingsRepository repository,
            ILogger<GetAllSettingsByAppHandler> logger)
        {
            _anonymizer = anonymizer;
            _repository = repository;
            _logger = logger;
        }
        public async Task<IDictionary<string, string>> Handle(GetAllSettingsByAppQuery request, CancellationToken cancellationToken)
        {
            // Only the application name is logged here, not the settings values.
            _logger.LogInformation("Consulta de busca de configurações da aplicação {ApplicationName} recebida", request.Application);
            var queryResult = await _repository.GetAllByApplication(request.Application, cancellationToken);
            // The caller receives whatever Anonymize returns from the loaded settings.
            return _anonymizer.Anonymize(queryResult);
        }
    }
}
