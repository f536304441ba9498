/*
 * Replaces an application's stored settings with the map in the command. It first reads the stored
 * settings and removes every key that the map lacks. It then writes each entry of the map through
 * the repository, one awaited SetAsync call per entry.
 */
using ValroVo.Agent.Domain.Core.Common.Repositories;
using MediatR;
using Microsoft.Extensions.Logging;

namespace ValroVo.Agent.Application.Core.Common.Commands.UpdateAllSettingsByApp
{
    public class UpdateAllSettingsByAppHandler : IRequestHandler<UpdateAllSettingsByAppCommand, Unit>
    {
        private readonly IAppSettingsRepository _repository;
        private readonly ILogger<UpdateAllSettingsByAppHandler> _logger;

        public UpdateAllSettingsByAppHandler(
            IAppSettingsRepository repository, ILogger<UpdateAllSettingsByAppHandler> logger)
        {
            _repository = repository;
            _logger = logger;
        }

        public async Task<Unit> Handle(UpdateAllSettingsByAppCommand request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Comando de atualização de todas as configurações da aplicação {ApplicationName} recebido", request.ApplicationName);

            // Removal runs before the writes, so a key present in both the store and the map is
            // only written, never deleted.
            await RemoveOldSettingsAsync(request, cancellationToken);

            foreach (var setting in request.Settings)
            {
                await _repository.SetAsync(setting.Key, setting.Value, request.ApplicationName, cancellationToken);
            }

            return Unit.Value;
        }

        private async Task RemoveOldSettingsAsync(UpdateAllSettingsByAppCommand request, CancellationToken cancellationToken)
        {
            var currentSettings = await _repository.GetAllByApplication(request.ApplicationName, cancellationToken);
            var currentSettingsKeys = currentSettings.Select(setting => setting.Name);

            // Keys are compared with the default string comparer, so matching is case-sensitive;
            // for example, stored keys A, B, C and map keys B, D give deletedKeys {A, C}, and D is
            // added later by the write loop.
            var deletedKeys = currentSettingsKeys
                .ExceptBy(request.Settings.Keys, key => key)
                .ToArray();

            // Skips the repository call when nothing stored is missing from the map.
            if (deletedKeys.Length == 0)
            {
                return;
            }

            await _repository.RemoveAsync(deletedKeys, request.ApplicationName, cancellationToken);
        }
    }
}
