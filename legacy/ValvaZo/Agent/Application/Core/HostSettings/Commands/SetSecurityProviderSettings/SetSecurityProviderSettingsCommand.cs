/*
 * Handles the command that stores security provider settings with explicit token, JWKS and API
 * endpoints for the Host application. Handle logs the request, maps the resource onto
 * HostSettingsSecurityProvider with Mapster and validates the mapped value against seven
 * specifications. It calls SaveAsync only if all of them pass. Invalid input returns the collected
 * errors and changes nothing, while valid input returns true once saving finishes. SaveAsync
 * clears the keys in HostSettingsSecurityProviderDiscoverableNames.KEYS_TO_CLEAN and then writes
 * seven Security__0__ keys for ApplicationName.Host.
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
using System;
using System.Threading;
using System.Threading.Tasks;
using ValvaZo.Agent.Domain.Core.HostSettings.Specifications;

namespace ValvaZo.Agent.Application.Core.HostSettings.Commands.SetSecurityProviderSettings
{
    public record SetSecurityProviderSettingsCommand(SecurityProviderSettingsResource Data) : IRequest<OneOf<bool, ErrorMessage>>;

    public class SetSecurityProviderSettingsHandler : IRequestHandler<SetSecurityProviderSettingsCommand, OneOf<bool, ErrorMessage>>
    {
        private readonly IValidatorFactory _validatorFactory;
        private readonly IAppSettingsRepository _settingsRepository;
        private readonly ILogger<SetSecurityProviderSettingsHandler> _logger;

        public SetSecurityProviderSettingsHandler(IValidatorFactory validatorFactory, IAppSettingsRepository settingsRepository, ILogger<SetSecurityProviderSettingsHandler> logger)
        {
            _validatorFactory = validatorFactory;
            _settingsRepository = settingsRepository;
            _logger = logger;
        }

        /// <summary>
        /// The result is either true or the validation errors, which are returned as the
        /// ErrorMessage branch of the OneOf without further wrapping.
        /// </summary>
        public async Task<OneOf<bool, ErrorMessage>> Handle(SetSecurityProviderSettingsCommand request, CancellationToken cancellationToken)
        {
            // The request is serialized in full into the Information log, so every resource field
            // passed in appears there before it is checked.
            _logger.LogInformation("Comando de configurar o provedor de segurança do Host: {0}{1}", Environment.NewLine, JsonConvert.SerializeObject(request, Formatting.Indented));
            // Later steps work only on this Mapster copy; members of the resource without a
            // matching member on HostSettingsSecurityProvider never reach validation or storage.
            var settings = request.Data.Adapt<HostSettingsSecurityProvider>();
            var validationResult = Validate(settings);

            // The early return keeps SaveAsync, and with it the key removal, from running on
            // invalid settings.
            if (!validationResult.IsValid)
            {
                return validationResult.Errors;
            }

            await SaveAsync(settings, cancellationToken);

            return true;
        }

        /// <summary>
        /// Uses the same validator name as the discoverable handler but adds three URL
        /// specifications for the create-token, JWKS and API base endpoints. A new validator is
        /// built on each call, and each specification carries the message key reported if it fails.
        /// </summary>
        private IValidationResult Validate(HostSettingsSecurityProvider instance) => _validatorFactory
            .New<HostSettingsSecurityProvider>("set-host-settings-security-provider")
                .AddSpecification(new HostSecurityProviderSettingsIssuerShouldNotBeEmptySpec<HostSettingsSecurityProvider>(), "set-host-settings-security-provider.issuer-should-not-be-null-or-empty")
                .AddSpecification(new HostSecurityProviderSettingsAdminUsernameShouldNotBeEmptySpec<HostSettingsSecurityProvider>(), "set-host-settings-security-provider.admin-username-should-not-be-null-or-empty")
                .AddSpecification(new HostSecurityProviderSettingsDisplayNameShouldNotBeEmptySpec<HostSettingsSecurityProvider>(), "set-host-settings-security-provider.display-name-should-not-be-null-or-empty")
                .AddSpecification(new HostSecurityProviderSettingsCreateTokenEndpointShouldBeValidUrlSpec(), "set-host-settings-security-provider.create-token-endpoint-should-be-valid")
                .AddSpecification(new HostSecurityProviderSettingsJwksEndpointShouldBeValidUrlSpec(), "set-host-settings-security-provider.jwks-endpoint-should-be-valid")
                .AddSpecification(new HostSecurityProviderSettingsApiBaseUrlShouldBeValidUrlSpec(), "set-host-settings-security-provider.api-base-url-should-be-valid")
            .Validate(instance);

        private async Task SaveAsync(HostSettingsSecurityProvider settings, CancellationToken cancellationToken)
        {
            // This runs first so that the seven writes below are not undone by a later removal,
            // even if one of them is also listed in KEYS_TO_CLEAN.
            await _settingsRepository.RemoveAsync(HostSettingsSecurityProviderDiscoverableNames.KEYS_TO_CLEAN, ApplicationName.Host, cancellationToken);
            // Double underscores stand for the configuration section separator, so these keys read
            // as Security:0:Provider and so on, the first element of a Security list.
            await _settingsRepository.SetAsync("Security__0__Provider", settings.Provider, ApplicationName.Host, cancellationToken);
            await _settingsRepository.SetAsync("Security__0__Issuer", settings.Issuer, ApplicationName.Host, cancellationToken);
            await _settingsRepository.SetAsync("Security__0__CreateTokenEndpoint", settings.CreateTokenEndpoint, ApplicationName.Host, cancellationToken);
            await _settingsRepository.SetAsync("Security__0__JwksEndpoint", settings.JwksEndpoint, ApplicationName.Host, cancellationToken);
            await _settingsRepository.SetAsync("Security__0__ApiBaseUrl", settings.ApiBaseUrl, ApplicationName.Host, cancellationToken);
            await _settingsRepository.SetAsync("Security__0__AdminUsername", settings.AdminUsername, ApplicationName.Host, cancellationToken);
            await _settingsRepository.SetAsync("Security__0__DisplayName", settings.DisplayName, ApplicationName.Host, cancellationToken);
        }
    }
}
