/*
 * Turns a port request into the Host's URLS setting. It picks https when the certificate loader
 * reports that the certificate can be loaded, and http otherwise. It then removes any
 * ASPNETCORE_URLS entry and writes URLS. The password is blanked only in the logged copy, because
 * `with` builds a new record and leaves the request unchanged.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using ValroVo.Agent.Domain.Core.Common.Repositories;
using ValroVo.Agent.Domain.Core.Common.ValueObjects;
using ValroVo.Agent.Domain.Core.HostSettings.Services;

namespace ValroVo.Agent.Application.Core.HostSettings.Commands.SetHostPortSettings;

public class SetHostPortSettingsHandler(
	IAppSettingsRepository settingsRepository,
	ICertificateLoader certificateLoader,
	ILogger<SetHostPortSettingsHandler> logger) : IRequestHandler<SetHostPortSettingsCommand, Unit>
{
	public async Task<Unit> Handle(SetHostPortSettingsCommand request, CancellationToken cancellationToken)
	{
		// The certificate password is left out of the log.
		logger.LogInformation("Comando para configuração da porta do Host recebido: {@Request}",
			request with { Certificate = request.Certificate is null ? null : request.Certificate with { Password = null } });
		
		var protocol = certificateLoader.CanLoadCertificate(request.Certificate?.Path, request.Certificate?.KeyPath, request.Certificate?.Password) 
			? "https"
			: "http";
		
		var urls = $"{protocol}://*:{request.Port}";

		// ASPNETCORE_URLS is removed before URLS is written, so the older key is not left
		// alongside the new one.
		await settingsRepository.RemoveAsync(["ASPNETCORE_URLS"], ApplicationName.Host, cancellationToken);
		await settingsRepository.SetAsync("URLS", urls, ApplicationName.Host, cancellationToken);

		return Unit.Value;
	}
}
