/*
 * Stores the public ValroVo URI under the PublicValroVoUri key for the ValroVo application. A
 * non-empty URI must pass UriHelper.IsValidAbsoluteUri, or a UserFriendlyException is thrown. An
 * empty one is replaced by a host-name URL built from Port and UseHttps. In both cases the scheme
 * is then set from UseHttps before saving.
 */
using MediatR;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using ValroVo.Agent.Application.Core.HostSettings.Helpers;
using ValvaZo.Agent.CrossCutting.Core;
using ValroVo.Agent.Domain.Core.Common.Exceptions;
using ValroVo.Agent.Domain.Core.Common.Repositories;
using ValroVo.Agent.Domain.Core.Common.ValueObjects;

namespace ValroVo.Agent.Application.Core.HostSettings.Commands.SetPublicValroVoUri;

public class SetPublicValroVoUriHandler(
	IAppSettingsRepository repository,
	IStringLocalizer<Messages> localizer,
	ILogger<SetPublicValroVoUriHandler> logger) : IRequestHandler<SetPublicValroVoUriCommand, Unit>
{
	private const string PUBLIC_VALROVO_SETTINGS_KEY = "PublicValroVoUri";

	public async Task<Unit> Handle(SetPublicValroVoUriCommand request, CancellationToken cancellationToken)
	{
		logger.LogInformation("Comando para configurar uri pública do ValroVo. {@Payload}", request);
		var isEmpty = string.IsNullOrEmpty(request.PublicValroVoUri);

		if (!isEmpty)
		{
			if (!UriHelper.IsValidAbsoluteUri(request.PublicValroVoUri))
			{
				throw new UserFriendlyException("set-public-valrovo-uri.invalid-uri",
					localizer.GetString(Messages.SetPublicValroVoUriHandler_InvalidUri));
			}
		}

		// The request object itself is overwritten, since PublicValroVoUri has a setter, so the
		// caller's command ends up holding the saved value.
		request.PublicValroVoUri = isEmpty ? UriHelper.GetHostNameUrl(request.Port, request.UseHttps) : request.PublicValroVoUri;
		request.PublicValroVoUri = UriHelper.ChangeScheme(request.PublicValroVoUri!, request.UseHttps);
		
		await repository.SetAsync(PUBLIC_VALROVO_SETTINGS_KEY, request.PublicValroVoUri!, ApplicationName.ValroVo, cancellationToken);

		return Unit.Value;
	}
}
