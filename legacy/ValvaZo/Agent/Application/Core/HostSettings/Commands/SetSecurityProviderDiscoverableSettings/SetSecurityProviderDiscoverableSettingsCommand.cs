/*
 * Handles the command that stores discovery-based security provider settings for the Host
 * application. Handle logs the request as indented JSON and maps the resource onto
 * HostSettingsSecurityProviderDiscoverable with Mapster. It then runs the mapped value through
 * Validate and calls SaveAsync only when every specification passes. A failed validation returns
 * its errors and writes nothing, while success returns true. SaveAsync clears the keys in
 * HostSettingsSecurityProviderNames.KEYS_TO_CLEAN and then writes five Security__0__ keys for
 * ApplicationName.Host.
 */
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Application.Core.Common.Validation;
using ValvaZo.Agent.Application.Core.HostSettings.Dtos;
using ValvaZo.Agent.Domain.Core.Common.Repositories;
using ValvaZo.Agent.Domain.Core.Common.ValueObjects;
using ValvaZo.Agent.Domain.Core.HostSettings.ValueObjects;
using MediatR;
using Mapster;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using OneOf;
using System.Threading;
using System.Threading.Tasks;
using ValvaZo.Agent.Domain.Core.HostSettings.Specifications;
using System;

namespace ValvaZo.Agent.Application.Core.HostSettings.Commands.SetSecurityProviderDiscoverableSettings
{
    public record SetSecurityProviderDiscoverableSettingsCommand(SecurityProviderDiscoverableSettingsResource Data) : IRequest<OneOf<bool, ErrorMessage>>;

    public class SetSecurityProviderDiscoverableSettingsHandler : IRequestHandler<SetSecurityProviderDiscoverableSettingsCommand, OneOf<bool, ErrorMessage>>
    {
        private readonly IValidatorFactory _validatorFactory;
        private readonly IAppSettingsRepository _settingsRepository;
        private readonly ILogger<SetSecurityProviderDiscoverableSettingsHandler> _logger;

        public SetSecurityProviderDiscoverableSettingsHandler(IValidatorFactory validatorFactory, IAppSettingsRepository settingsRepository, ILogger<SetSecurityProviderDiscoverableSettingsHandler> logger)
        {
            _validatorFactory = validatorFactory;
            _settingsRepository = settingsRepository;
            _logger = logger;
        }

        /// <summary>
        /// Resolves to true on success; otherwise validationResult.Errors is handed back as the
        /// ErrorMessage branch of the OneOf.
        /// </summary>
        public async Task<OneOf<bool, ErrorMessage>> Handle(SetSecurityProviderDiscoverableSettingsCommand request, CancellationToken cancellationToken)
        {
            // The whole request, every field of the resource included, goes to the Information log
            // before any validation runs.
            _logger.LogInformation("Comando de configurar o provedor de segurança do Host: {0}{1}", Environment.NewLine, JsonConvert.SerializeObject(request, Formatting.Indented));
            // Validation and saving both read this mapped copy, not request.Data.
            var settings = request.Data.Adapt<HostSettingsSecurityProviderDiscoverable>();
            var validationResult = Validate(settings);

            // Returning before SaveAsync leaves the stored settings untouched when any
            // specification fails.
            if (!validationResult.IsValid)
            {
                return validationResult.Errors;
            }

            await SaveAsync(settings, cancellationToken);

            return true;
        }

        /// <summary>
        /// Builds a new validator on each call and pairs each of four specifications with the
        /// message key reported when that one fails.
        /// </summary>
        private IValidationResult Validate(HostSettingsSecurityProviderDiscoverable instance) => _validatorFactory
            .New<HostSettingsSecurityProviderDiscoverable>("set-host-settings-security-provider")
                .AddSpecification(new HostSecurityProviderSettingsIssuerShouldNotBeEmptySpec<HostSettingsSecurityProviderDiscoverable>(), "set-host-settings-security-provider.issuer-should-not-be-null-or-empty")
                .AddSpecification(new HostSecurityProviderSettingsAdminUsernameShouldNotBeEmptySpec<HostSettingsSecurityProviderDiscoverable>(), "set-host-settings-security-provider.admin-username-should-not-be-null-or-empty")
                .AddSpecification(new HostSecurityProviderSettingsDisplayNameShouldNotBeEmptySpec<HostSettingsSecurityProviderDiscoverable>(), "set-host-settings-security-provider.display-name-should-not-be-null-or-empty")
                .AddSpecification(new HostSecurityProviderSettingsDiscoveryEndpointShouldBeValidUrlSpec(), "set-host-settings-security-provider.jwks-endpoint-should-be-valid")
            .Validate(instance);

        private async Task SaveAsync(HostSettingsSecurityProviderDiscoverable settings, CancellationToken cancellationToken)
        {
            // Removal comes before the writes, so a key that appears in KEYS_TO_CLEAN and is also
            // set below keeps its new value.
            await _settingsRepository.RemoveAsync(HostSettingsSecurityProviderNames.KEYS_TO_CLEAN, ApplicationName.Host, cancellationToken);
            // A double underscore is the .NET configuration separator for environment-style keys,
            // so this maps to Security:0:Provider, the first entry of a Security list.
            await _settingsRepository.SetAsync("Security__0__Provider", settings.Provider, ApplicationName.Host, cancellationToken);
            await _settingsRepository.SetAsync("Security__0__Issuer", settings.Issuer, ApplicationName.Host, cancellationToken);
            await _settingsRepository.SetAsync("Security__0__DiscoveryEndpoint", settings.DiscoveryEndpoint, ApplicationName.Host, cancellationToken);
            await _settingsRepository.SetAsync("Security__0__AdminUsername", settings.AdminUsername, ApplicationName.Host, cancellationToken);
            await _settingsRepository.SetAsync("Security__0__DisplayName", settings.DisplayName, ApplicationName.Host, cancellationToken);
        }
    }
}
