/*
 * Sets the address the host listens on by building an ASP.NET Core URL from the requested port and
 * storing it as a host setting. The handler always returns true once the write completes. Nothing
 * checks the port first: any value is written as given, and only a null port is replaced.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Application.Core.Common.Validation;
using ValvaZo.Agent.Domain.Core.Common.Repositories;
using ValvaZo.Agent.Domain.Core.Common.ValueObjects;

namespace ValvaZo.Agent.Application.Core.HostSettings.Commands.SetHostPortSettings;

public record SetHostPortSettingsCommand(int? Port) : IRequest<OneOf<bool, ErrorMessage>>;

public class SetHostPortSettingsHandler : IRequestHandler<SetHostPortSettingsCommand, OneOf<bool, ErrorMessage>>
{
    private readonly IValidatorFactory _validatorFactory;
    private readonly IAppSettingsRepository _settingsRepository;
    private readonly ILogger<SetHostPortSettingsHandler> _logger;

    public SetHostPortSettingsHandler(IValidatorFactory validatorFactory, 
        IAppSettingsRepository settingsRepository, 
        ILogger<SetHostPortSettingsHandler> logger)
    {
        _validatorFactory = validatorFactory;
        _settingsRepository = settingsRepository;
        _logger = logger;
    }

    public async Task<OneOf<bool, ErrorMessage>> Handle(SetHostPortSettingsCommand request, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Comando de configurar a porta do Host recebido: {0}{1}",
            Environment.NewLine, JsonConvert.SerializeObject(request, Formatting.Indented));
        
        await SaveAsync(request.Port, cancellationToken);

        return true;
    }

    private async Task SaveAsync(int? port, CancellationToken cancellationToken)
    {
        string url = $"http://*:{port ?? 7017}";
        // "ASPNETCORE_URLS" is the setting ASP.NET Core reads for its listening addresses, so the
        // host picks up the new port when it next reads that setting.
        await _settingsRepository.SetAsync("ASPNETCORE_URLS", url, ApplicationName.Host, cancellationToken);
    }
}
