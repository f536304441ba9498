/*
 * Validates three URI fields of the request with one shared rule: a value may be null or empty,
 * and otherwise must pass UriHelper's absolute-URI check. Every failure uses the same localized
 * message, with the field's name passed as its format argument so the text names the failing
 * field.
 */
using FluentValidation;
using Microsoft.Extensions.Localization;
using ValroVo.Agent.Application.Core.HostSettings.Dtos;
using ValroVo.Agent.Application.Core.HostSettings.Helpers;
using ValvaZo.Agent.CrossCutting.Core;

namespace ValroVo.Agent.Application.Core.HostSettings.Validators;

public class FinishHostSettingsRequestValidator : AbstractValidator<FinishHostSettingsRequest>
{
    public FinishHostSettingsRequestValidator(IStringLocalizer<Messages> localizer)
    {
        // Both null and "" pass; only a non-empty string is sent to the helper.
        RuleFor(x => x.ValroVoPublicUri)
            .Must(uri => string.IsNullOrEmpty(uri) || UriHelper.IsValidAbsoluteUri(uri))
            .WithMessage(rule => localizer[Messages.FinishHostSettingsRequestValidator_MustBeAValidAbsoluteUri, nameof(FinishHostSettingsRequest.ValroVoPublicUri)]);

        RuleFor(x => x.ConnectorUri)
            .Must(uri => string.IsNullOrEmpty(uri) || UriHelper.IsValidAbsoluteUri(uri))
            .WithMessage(rule => localizer[Messages.FinishHostSettingsRequestValidator_MustBeAValidAbsoluteUri, nameof(FinishHostSettingsRequest.ConnectorUri)]);

        RuleFor(x => x.ErpIntegrationSetupUri)
            .Must(uri => string.IsNullOrEmpty(uri) || UriHelper.IsValidAbsoluteUri(uri))
            .WithMessage(rule => localizer[Messages.FinishHostSettingsRequestValidator_MustBeAValidAbsoluteUri, nameof(FinishHostSettingsRequest.ErpIntegrationSetupUri)]);

    }
}
