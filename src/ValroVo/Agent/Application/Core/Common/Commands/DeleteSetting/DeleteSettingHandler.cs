/*
 * Handles a request to delete one setting of an application by logging it and passing the key to
 * the settings repository.
 */
using ValroVo.Agent.Domain.Core.Common.Repositories;
using MediatR;
using Microsoft.Extensions.Logging;

namespace ValroVo.Agent.Application.Core.Common.Commands.DeleteSetting
{
    public class DeleteSettingHandler: IRequestHandler<DeleteSettingCommand, Unit>
    {
        private readonly IAppSettingsRepository _repository;
        private readonly ILogger<DeleteSettingHandler> _logger;

        public DeleteSettingHandler(
            IAppSettingsRepository repository, ILogger<DeleteSettingHandler> logger)
        {
            _repository = repository;
            _logger = logger;
        }

        public async Task<Unit> Handle(DeleteSettingCommand request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Comando para deletar a configuração {SettingKey} da aplicação {ApplicationName} recebido", request.SettingKey, request.ApplicationName);

            // The key is wrapped in a one-element array because the repository removal takes a
            // batch of keys; no check is made that the key exists first.
            await _repository.RemoveAsync(new[] {request.SettingKey}, request.ApplicationName, cancellationToken);

            return Unit.Value;
        }
    }
}
