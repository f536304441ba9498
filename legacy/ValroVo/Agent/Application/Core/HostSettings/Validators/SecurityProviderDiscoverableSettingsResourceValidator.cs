/*
 * Validates discoverable security provider settings with FluentValidation, pairing each failure
 * with a fixed error code and a localized message.
 */
using System.Diagnostics.CodeAnalysis;
using FluentValidation;
using Microsoft.Extensions.Localization;
using ValroVo.Agent.Application.Core.HostSettings.Dtos;
using ValroVo.Agent.Application.Core.HostSettings.Helpers;
using ValvaZo.Agent.CrossCutting.Core;

namespace ValroVo.Agent.Application.Core.HostSettings.Validators;

[ExcludeFromCodeCoverage]
public class SecurityProviderDiscoverableSettingsResourceValidator : AbstractValidator<SecurityProviderDiscoverableSettingsResource>
{
    /// <summary>
    /// Messages are fetched from the localizer when the validator is built, so they use the culture
    /// current at that time.
    /// </summary>
    public SecurityProviderDiscoverableSettingsResourceValidator(IStringLocalizer<Messages> localizer)
    {
        // NotEmpty rejects null, empty and whitespace-only strings; the same check applies to
        // AdminUsername and DisplayName below.
        RuleFor(x => x.Issuer)
            .NotEmpty().WithErrorCode("security-provider-discoverable-settings.issuer-is-required")
            .WithMessage(localizer.GetString(Messages.SecurityProviderDiscoverableSettingsResourceValidator_IssuerIsRequired));

        RuleFor(x => x.AdminUsername)
            .NotEmpty().WithErrorCode("security-provider-discoverable-settings.admin-username-is-required")
            .WithMessage(localizer.GetString(Messages.SecurityProviderDiscoverableSettingsResourceValidator_AdminUsernameIsRequired));

        RuleFor(x => x.DisplayName)
            .NotEmpty().WithErrorCode("security-provider-discoverable-settings.display-name-is-required")
            .WithMessage(localizer.GetString(Messages.SecurityProviderDiscoverableSettingsResourceValidator_DisplayNameIsRequired));

        // DiscoveryEndpoint has no NotEmpty rule, so a null or empty value passes or fails only
        // according to UriHelper.IsValidAbsoluteUri.
        RuleFor(x => x.DiscoveryEndpoint)
            .Must(UriHelper.IsValidAbsoluteUri)
            .WithErrorCode("security-provider-discoverable-settings.discovery-endpoint-must-be-a-valid-uri")
            .WithMessage(localizer.GetString(Messages.SecurityProviderDiscoverableSettingsResourceValidator_DiscoveryEndpointMustBeAValidAbsoluteUri));
    }
}
