/*
 * Handles a command that points the host at a license server. The command's resource is mapped to
 * HostLicenseServerSettings, and its host name and port are checked against two specifications. On
 * success, the host name, port and FederalId are each written as a host setting. The handler
 * returns true, or the grouped validation errors when a check fails. Validation happens entirely
 * before the first write, so a rejected command leaves the stored settings unchanged.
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
using ValvaZo.Agent.Application.Core.Common.Validation;
using ValvaZo.Agent.Application.Core.HostSettings.Dtos;
using ValvaZo.Agent.Domain.Core.Common.Repositories;
using ValvaZo.Agent.Domain.Core.Common.ValueObjects;
using ValvaZo.Agent.Domain.Core.HostSettings.Specifications;
using ValvaZo.Agent.Domain.Core.HostSettings.ValueObjects;

namespace ValvaZo.Agent.Application.Core.HostSettings.Commands.SetLicenseServerSettings;

public class SetLicenseServerSettingsHandler : IRequestHandler<SetLicenseServerSettingsCommand, OneOf<bool, ErrorMessage>>
{
    private readonly IValidatorFactory _validatorFactory;
    private readonly IAppSettingsRepository _settingsRepository;
    private readonly ILogger<SetLicenseServerSettingsHandler> _logger;

    public SetLicenseServerSettingsHandler(IValidatorFactory validatorFactory,
        IAppSettingsRepository settingsRepository,
        ILogger<SetLicenseServerSettingsHandler> logger)
    {
        _validatorFactory = validatorFactory;
        _settingsRepository = settingsRepository;
        _logger = logger;
    }

    public async Task<OneOf<bool, ErrorMessage>> Handle(SetLicenseServerSettingsCommand request,
        CancellationToken cancellationToken)
    {
        // The full request is logged, federal id included, as indented JSON after a line break.
        _logger.LogInformation("Comando de configurar o license server do host recebido: {0}{1}",
            Environment.NewLine, JsonConvert.SerializeObject(request, Formatting.Indented));

        // Mapster copies the resource into HostLicenseServerSettings by matching member names, so
        // validation and saving work on the mapped copy.
        HostLicenseServerSettings settings = request.LicenseServerSettingsResource.Adapt<HostLicenseServerSettings>();

        IValidationResult validate = Validate(settings);

        if (!validate.IsValid)
        {
            return validate.Errors;
        }

        await SaveAsync(settings, cancellationToken);

        return true;
    }


    private IValidationResult Validate(HostLicenseServerSettings instance)
    {
        return _validatorFactory
            .New<HostLicenseServerSettings>("set-host-license-server-settings")
            .AddSpecification(new HostLicenseServerSettingsHostNameShouldBeValidSpec(), "set-host-license-server-settings.hostname-should-be-valid")
            .AddSpecification(new HostLicenseServerSettingsPortShouldBeValidSpec(), "set-host-license-server-settings.port-should-be-in-min-max")
            .Validate(instance);
    }

    /// <summary>
    /// The keys use the double-underscore form .NET configuration reads as nested sections. For
    /// example, "License__Defaults__ServerPort" maps to License:Defaults:ServerPort.
    /// </summary>
    private async Task SaveAsync(HostLicenseServerSettings settings, CancellationToken cancellationToken)
    {
        // The three writes are awaited one after another, in a fixed order: address, then port,
        // then FederalId.
        await _settingsRepository.SetAsync("License__Defaults__ServerIp", settings.HostName, ApplicationName.Host, cancellationToken);
        await _settingsRepository.SetAsync("License__Defaults__ServerPort", settings.Port, ApplicationName.Host, cancellationToken);
        await _settingsRepository.SetAsync("License__Defaults__CNPJ", settings.FederalId, ApplicationName.Host, cancellationToken);
    }
}
