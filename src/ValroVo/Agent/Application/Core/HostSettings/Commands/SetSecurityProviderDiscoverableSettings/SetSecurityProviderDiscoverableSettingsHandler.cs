/*
 * Configures the Host for a discoverable security provider, then runs the related port, SSL
 * certificate, license server and public URI commands through MediatR. Input is validated first;
 * on failure a UserFriendlyException carries each validation error and nothing is stored. The
 * provider settings are written as Security__0__ keys after the keys in KEYS_TO_CLEAN are cleared.
 * Only then are the follow-up commands sent, one at a time and in a fixed order.
 */
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using ValroVo.Agent.Application.Core.HostSettings.Commands.SetHostPortSettings;
using ValroVo.Agent.Application.Core.HostSettings.Commands.SetLicenseServerSettings;
using ValroVo.Agent.Application.Core.HostSettings.Commands.SetPublicValroVoUri;
using ValroVo.Agent.Application.Core.HostSettings.Commands.SetSslCertificateSettings;
using ValroVo.Agent.Application.Core.HostSettings.Dtos;
using ValvaZo.Agent.CrossCutting.Core;
using ValroVo.Agent.Domain.Core.Common.Exceptions;
using ValroVo.Agent.Domain.Core.Common.Repositories;
using ValroVo.Agent.Domain.Core.Common.ValueObjects;
using ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;
using ValvaZo.Agent.Domain.Core.HostSettings.ValueObjects;

namespace ValroVo.Agent.Application.Core.HostSettings.Commands.SetSecurityProviderDiscoverableSettings;

public class SetSecurityProviderDiscoverableSettingsHandler(
	IValidator<SecurityProviderDiscoverableSettingsResource> validator,
	IStringLocalizer<Messages> localizer,
	IAppSettingsRepository settingsRepository,
	ISender sender,
	ILogger<SetSecurityProviderDiscoverableSettingsHandler> logger) : IRequestHandler<SetSecurityProviderDiscoverableSettingsCommand, Unit>
{
	public async Task<Unit> Handle(SetSecurityProviderDiscoverableSettingsCommand request, CancellationToken cancellationToken)
	{
		logger.LogInformation(
			"Comando de configurar o provedor de segurança do Host: {NewLine}{@Request}",
			Environment.NewLine,
			// The SSL certificate password is left out of the log.
			request with { Data = request.Data with { SslCertificate = request.Data.SslCertificate is null ? null : request.Data.SslCertificate with { Password = null } } });
			
		var validationResult = await validator.ValidateAsync(request.Data, cancellationToken);
		if (!validationResult.IsValid)
		{
			throw new UserFriendlyException("set-security-provider-discoverable-settings.invalid-input-data",
				localizer.GetString(Messages.SetSecurityProviderDiscoverableSettings_InvalidInputData))
			{
				ErrorDetails = validationResult.Errors.Select(failure => new ErrorDetailed(failure.ErrorCode, failure.ErrorMessage)).ToArray()
			};
		}

		await SetSecurityProviderSettingsAsync(request, cancellationToken);
		await ExecuteAdditionalCommandsAsync(request, cancellationToken);

		return Unit.Value;
	}

	private async Task ExecuteAdditionalCommandsAsync(SetSecurityProviderDiscoverableSettingsCommand request, CancellationToken cancellationToken)
	{
		// The commands are typed as object so they can share one array, and ISender.Send(object)
		// dispatches each by its runtime type. Both the port command and the public URI command
		// fall back to port 7017 when Port is null, so the Host binding and the public URI use the
		// same port.
		object[] commands =
		[
			new SetHostPortSettingsCommand(request.Data.Port)
			{
				Certificate = request.Data.SslCertificate
			},
			new SetSslCertificateSettingsCommand(request.Data.SslCertificate),
			new SetLicenseServerSettingsCommand(request.Data.LicenseServer),
			new SetPublicValroVoUriCommand(request.Data.PublicValroVoUri)
			{
				Port = request.Data.Port ?? 7017,
				UseHttps = !string.IsNullOrEmpty(request.Data.SslCertificate?.Path)
			}
		];

		// Commands are awaited one after another, so an exception in one stops the later ones from
		// running.
		foreach (var command in commands)
		{
			await sender.Send(command, cancellationToken);
		}
	}

	private async Task SetSecurityProviderSettingsAsync(SetSecurityProviderDiscoverableSettingsCommand request, CancellationToken cancellationToken)
	{
		// Provider is not set here, so its value comes from
		// HostSettingsSecurityProviderDiscoverable itself; the other four values are copied from
		// the request.
		var settings = new HostSettingsSecurityProviderDiscoverable
		{
			Issuer = request.Data.Issuer,
			AdminUsername = request.Data.AdminUsername,
			DisplayName = request.Data.DisplayName,
			DiscoveryEndpoint = request.Data.DiscoveryEndpoint
		};

		var configurationKeyAndValues = new (string, object)[]
		{
			("Security__0__Provider", settings.Provider),
			("Security__0__Issuer", settings.Issuer),
			("Security__0__DiscoveryEndpoint", settings.DiscoveryEndpoint),
			("Security__0__AdminUsername", settings.AdminUsername),
			("Security__0__DisplayName", settings.DisplayName)
		};

		// Old security keys are removed before the new ones are written, so entries in
		// KEYS_TO_CLEAN that the new set does not write are gone afterwards.
		await settingsRepository.RemoveAsync(HostSettingsSecurityProviderNames.KEYS_TO_CLEAN, ApplicationName.Host, cancellationToken);
		foreach (var (configurationKey, value) in configurationKeyAndValues)
		{
			await settingsRepository.SetAsync(configurationKey, value, ApplicationName.Host, cancellationToken);
		}
	}
}
