/*
 * Validates and stores the host's security provider settings. Handle maps the incoming resource
 * onto a HostSettingsSecurityProvider with Mapster and checks it against six specifications. If
 * any check fails, it returns the validation errors and the repository is not touched. Otherwise
 * SaveAsync removes the keys in HostSettingsSecurityProviderDiscoverableNames.KeysToClean, then
 * writes seven values for the Host application, one Security__0__ key per property, and Handle
 * returns true.
 */
using Mapster;
using MediatR;
using Microsoft.Extensions.Logging;
using OneOf;
using ValroVo.Agent.Domain.Core.Common.Repositories;
using ValroVo.Agent.Domain.Core.Common.ValueObjects;
using ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Application.Core.Common.Validation;
using ValvaZo.Agent.Application.Core.HostSettings.Dtos;
using ValvaZo.Agent.Domain.Core.HostSettings.Specifications;
using HostSettingsSecurityProvider = ValvaZo.Agent.Domain.Core.HostSettings.ValueObjects.HostSettingsSecurityProvider;

namespace ValroVo.Agent.Application.Core.HostSettings.Commands.SetSecurityProviderSettings;

/// <summary>
/// The result is either true after a save or an ErrorMessage from validation, and Data is fixed at
/// construction.
/// </summary>
public record SetSecurityProviderSettingsCommand : IRequest<OneOf<bool, ErrorMessage>>
{
    public SetSecurityProviderSettingsCommand(SecurityProviderSettingsResource data)
    {
        Data = data;
    }

    public SecurityProviderSettingsResource Data { get; }
}

public class SetSecurityProviderSettingsHandler(
    IValidatorFactory validatorFactory,
    IAppSettingsRepository settingsRepository,
    ILogger<SetSecurityProviderSettingsHandler> logger)
    : IRequestHandler<SetSecurityProviderSettingsCommand, OneOf<bool, ErrorMessage>>
{
    public async Task<OneOf<bool, ErrorMessage>> Handle(
        SetSecurityProviderSettingsCommand request,
        CancellationToken cancellationToken)
    {
        // The {@Request} placeholder destructures the whole request, so every field of Data ends
        // up in the log.
        logger.LogInformation("Comando de configurar o provedor de segurança do Host: {NewLine}{@Request}",
            Environment.NewLine, request);

        // Mapster copies the resource onto the domain value object by matching property names, so
        // validation and storage both work on this mapped copy.
        var instance = request.Data.Adapt<HostSettingsSecurityProvider>();

        var validationResult = Validate(instance);
        // When a check fails, the validator's errors are returned as the ErrorMessage branch, so
        // nothing is removed or written.
        if (!validationResult.IsValid)
            return validationResult.Errors;

        await SaveAsync(instance, cancellationToken);

        // Handle reaches true only after the removal and all seven writes have completed without
        // throwing.
        return true;
    }

    /// <summary>
    /// Builds a validator named set-host-settings-security-provider and pairs each specification
    /// with the error code reported when it fails. Three specifications require a non-empty Issuer,
    /// AdminUsername and DisplayName, and three require valid URLs for the token endpoint, JWKS
    /// endpoint and API base URL. Provider has no check.
    /// </summary>
    private IValidationResult Validate(HostSettingsSecurityProvider instance)
    {
        return validatorFactory.New<HostSettingsSecurityProvider>("set-host-settings-security-provider")
            .AddSpecification(new HostSecurityProviderSettingsIssuerShouldNotBeEmptySpec<HostSettingsSecurityProvider>(),
                "set-host-settings-security-provider.issuer-should-not-be-null-or-empty")
            .AddSpecification(
                new HostSecurityProviderSettingsAdminUsernameShouldNotBeEmptySpec<HostSettingsSecurityProvider>(),
                "set-host-settings-security-provider.admin-username-should-not-be-null-or-empty")
            .AddSpecification(
                new HostSecurityProviderSettingsDisplayNameShouldNotBeEmptySpec<HostSettingsSecurityProvider>(),
                "set-host-settings-security-provider.display-name-should-not-be-null-or-empty")
            .AddSpecification(new HostSecurityProviderSettingsCreateTokenEndpointShouldBeValidUrlSpec(),
                "set-host-settings-security-provider.create-token-endpoint-should-be-valid")
            .AddSpecification(new HostSecurityProviderSettingsJwksEndpointShouldBeValidUrlSpec(),
                "set-host-settings-security-provider.jwks-endpoint-should-be-valid")
            .AddSpecification(new HostSecurityProviderSettingsApiBaseUrlShouldBeValidUrlSpec(),
                "set-host-settings-security-provider.api-base-url-should-be-valid")
            .Validate(instance);
    }

    private async Task SaveAsync(HostSettingsSecurityProvider settings, CancellationToken cancellationToken)
    {
        // The KeysToClean keys are cleared before the writes, so any of them not rewritten below
        // no longer exist for the Host.
        await settingsRepository.RemoveAsync(HostSettingsSecurityProviderDiscoverableNames.KeysToClean,
            ApplicationName.Host, cancellationToken);

        // Each value is stored under a Security__0__ key scoped to ApplicationName.Host, with one
        // awaited call per property, in this order.
        await settingsRepository.SetAsync("Security__0__Provider",
            settings.Provider, ApplicationName.Host, cancellationToken);

        await settingsRepository.SetAsync("Security__0__Issuer",
            settings.Issuer, ApplicationName.Host, cancellationToken);

        await settingsRepository.SetAsync("Security__0__CreateTokenEndpoint",
            settings.CreateTokenEndpoint, ApplicationName.Host, cancellationToken);

        await settingsRepository.SetAsync("Security__0__JwksEndpoint",
            settings.JwksEndpoint, ApplicationName.Host, cancellationToken);

        await settingsRepository.SetAsync("Security__0__ApiBaseUrl",
            settings.ApiBaseUrl, ApplicationName.Host, cancellationToken);

        await settingsRepository.SetAsync("Security__0__AdminUsername",
            settings.AdminUsername, ApplicationName.Host, cancellationToken);

        await settingsRepository.SetAsync("Security__0__DisplayName",
            settings.DisplayName, ApplicationName.Host, cancellationToken);
    }
}
