using FluentValidation;
using Microsoft.Extensions.Localization;
using ValroVo.Agent.Application.Core.HostSettings.Dtos;
using ValroVo.Agent.Application.Core.HostSettings.Helpers;
using ValvaZo.Agent.CrossCutting.Core;

namespace ValroVo.Agent.Application.Core.HostSettings.Validators;

public class SecurityProviderDiscoverableSettingsResourceValidator : AbstractValidator<SecurityProviderDiscoverableSettingsResource>
{
    public SecurityProviderDiscoverableSettingsResourceValidator(IStringLocalizer<Messages> localizer)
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

        RuleFor(x => x.DiscoveryEndpoint)
            .Must(UriHelper.IsValidAbsoluteUri)
            .WithMessage(localizer.GetString(Messages.SecurityProviderDiscoverableSettingsResourceValidator_DiscoveryEndpointMustBeAValidAbsoluteUri))
            .WithErrorCode("security-provider-discoverable-settings.discovery-endpoint-must-be-a-valid-uri");
    }
}
