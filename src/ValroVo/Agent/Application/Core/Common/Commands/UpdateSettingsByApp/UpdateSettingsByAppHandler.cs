/*
 * Writes each key-value pair from the command through the repository for the named application,
 * one SetAsync call per entry, awaited in turn. Unlike the full-replace handler, it never removes
 * stored keys that the map omits.
 */
using ValroVo.Agent.Domain.Core.Common.Repositories;
using MediatR;
using Microsoft.Extensions.Logging;

namespace ValroVo.Agent.Application.Core.Common.Commands.UpdateSettingsByApp
{
    public class UpdateSettingsByAppHandler: IRequestHandler<UpdateSettingsByAppCommand, Unit>
    {
        private readonly IAppSettingsRepository _repository;
        private readonly ILogger<UpdateSettingsByAppHandler> _logger;

        public UpdateSettingsByAppHandler(
            IAppSettingsRepository repository, ILogger<UpdateSettingsByAppHandler> logger)
        {
            _repository = repository;
            _logger = logger;
        }

        public async Task<Unit> Handle(UpdateSettingsByAppCommand request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Comando de atualização das configurações da aplicação {ApplicationName} recebido", request.ApplicationName);
            
            // An empty map leaves the store unchanged; only the log entry is written.
            foreach (var setting in request.Settings)
            {
                await _repository.SetAsync(setting.Key, setting.Value, request.ApplicationName, cancellationToken);
            }

            return Unit.Value;
        }
    }
}
