/*
 * Validates and stores the Host's license server settings as four License__Defaults__ keys, or
 * removes all four when the command carries null. A validation failure becomes a
 * UserFriendlyException listing each error's code and message, and nothing is written. Both the
 * clear path and the write path take their keys from GetKeyValuePairs, so the key list lives in
 * one place.
 */
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using ValroVo.Agent.Application.Core.HostSettings.Dtos;
using ValvaZo.Agent.CrossCutting.Core;
using ValroVo.Agent.Domain.Core.Common.Exceptions;
using ValroVo.Agent.Domain.Core.Common.Repositories;
using ValroVo.Agent.Domain.Core.Common.ValueObjects;

namespace ValroVo.Agent.Application.Core.HostSettings.Commands.SetLicenseServerSettings;

public class SetLicenseServerSettingsHandler(
	IValidator<LicenseServerSettingsResource> validator,
	IStringLocalizer<Messages> localizer,
	IAppSettingsRepository settingsRepository,
	ILogger<SetLicenseServerSettingsHandler> logger) : IRequestHandler<SetLicenseServerSettingsCommand, Unit>
{
	public async Task<Unit> Handle(SetLicenseServerSettingsCommand request, CancellationToken cancellationToken)
	{
		logger.LogInformation("Comando de configurar o servidor de licenças do host recebido: {@Request}", request);

		if (request.LicenseServer is null)
		{
			await CleanLicenseServerSettingsAsync(cancellationToken);
			return Unit.Value;
		}

		var validationResult = await validator.ValidateAsync(request.LicenseServer, cancellationToken);
		if (!validationResult.IsValid)
		{
			throw new UserFriendlyException("set-license-server-settings.failed-to-save-license-server-setting",
				localizer.GetString(Messages.SetLicenseServerSettingsHandler_FailedToSaveLicenseServerSettings))
			{
				ErrorDetails = validationResult.Errors.Select(err => new ErrorDetailed(err.ErrorCode, err.ErrorMessage)).ToArray()
			};
		}

		await SetLicenseServerSettingsAsync(request.LicenseServer, cancellationToken);

		return Unit.Value;
	}

	private async Task CleanLicenseServerSettingsAsync(CancellationToken cancellationToken)
	{
		// A blank resource is built only to read the key names; its values are ignored.
		var configKeys = GetKeyValuePairs(new LicenseServerSettingsResource()).Select(kvp => kvp.Key).ToArray();
		await settingsRepository.RemoveAsync(configKeys, ApplicationName.Host, cancellationToken);
	}

	private async Task SetLicenseServerSettingsAsync(LicenseServerSettingsResource settings, CancellationToken cancellationToken)
	{
		// Each key is written by its own SetAsync call, in list order.
		foreach (var (configKey, value) in GetKeyValuePairs(settings))
		{
			await settingsRepository.SetAsync(configKey, value, ApplicationName.Host, cancellationToken);
		}
	}

	/// <summary>
	/// Maps each setting to its double-underscore configuration key; values are passed as object
	/// whatever their type.
	/// </summary>
	private static IEnumerable<KeyValuePair<string, object>> GetKeyValuePairs(LicenseServerSettingsResource settings) =>
	[
		new KeyValuePair<string, object>("License__Defaults__ServerIp", settings.ServerIp),
		new KeyValuePair<string, object>("License__Defaults__ServerPort", settings.ServerPort),
		new KeyValuePair<string, object>("License__Defaults__CNPJ", settings.Cnpj),
		new KeyValuePair<string, object>("License__Defaults__ValrelinId", settings.ValrelinId)
	];
}
