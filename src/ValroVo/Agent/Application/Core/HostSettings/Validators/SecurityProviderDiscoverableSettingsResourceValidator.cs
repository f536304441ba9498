/*
 * Checks a discoverable security provider settings resource before it is saved. Issuer, admin
 * username and display name must be non-empty, and the discovery endpoint must pass UriHelper's
 * absolute-URI check. Nested license server settings are checked by the injected validator only
 * when they are present. The public URI is optional. Each rule pairs a localized message with a
 * fixed error code that callers can match.
 */
using FluentValidation;
using Microsoft.Extensions.Localization;
using ValroVo.Agent.Application.Core.HostSettings.Dtos;
using ValroVo.Agent.Application.Core.HostSettings.Helpers;
using ValvaZo.Agent.CrossCutting.Core;

namespace ValroVo.Agent.Application.Core.HostSettings.Validators;

public class SecurityProviderDiscoverableSettingsResourceValidator : AbstractValidator<SecurityProviderDiscoverableSettingsResource>
{
    public SecurityProviderDiscoverableSettingsResourceValidator(IStringLocalizer<Messages> localizer, IValidator<LicenseServerSettingsResource> licenseServerValidator)
    {
        RuleFor(x => x.Issuer)
            .NotEmpty()
            .WithMessage(localizer.GetString(Messages.SecurityProviderDiscoverableSettingsResourceValidator_IssuerIsRequired))
            .WithErrorCode("security-provider-discoverable-settings.issuer-is-required");

        RuleFor(x => x.AdminUsername)
            .NotEmpty()
            .WithMessage(localizer.GetString(Messages.SecurityProviderDiscoverableSettingsResourceValidator_AdminUsernameIsRequired))
            .WithErrorCode("security-provider-discoverable-settings.admin-username-is-required");

        RuleFor(x => x.DisplayName)
            .NotEmpty()
            .WithMessage(localizer.GetString(Messages.SecurityProviderDiscoverableSettingsResourceValidator_DisplayNameIsRequired))
            .WithErrorCode("security-provider-discoverable-settings.display-name-is-required");

        // Unlike the public URI below, this rule has no allowance for empty values, so whether a
        // blank endpoint passes depends entirely on UriHelper.IsValidAbsoluteUri.
        RuleFor(x => x.DiscoveryEndpoint)
            .Must(UriHelper.IsValidAbsoluteUri)
            .WithMessage(localizer.GetString(Messages.SecurityProviderDiscoverableSettingsResourceValidator_DiscoveryEndpointMustBeAValidAbsoluteUri))
            .WithErrorCode("security-provider-discoverable-settings.discovery-endpoint-must-be-a-valid-uri");

        // The license server and the public address are checked here too, before anything is
        // written: their commands run after the port and certificate are already stored.
        RuleFor(x => x.LicenseServer)
            .SetValidator(licenseServerValidator)
            .When(x => x.LicenseServer is not null);

        // A null or empty value leaves the public address unset and passes. Any other value must
        // satisfy UriHelper.IsValidAbsoluteUri.
        RuleFor(x => x.PublicValroVoUri)
            .Must(uri => string.IsNullOrEmpty(uri) || UriHelper.IsValidAbsoluteUri(uri))
            .WithMessage(localizer.GetString(Messages.SetPublicValroVoUriHandler_InvalidUri))
            .WithErrorCode("set-public-valrovo-uri.invalid-uri");
    }
}
