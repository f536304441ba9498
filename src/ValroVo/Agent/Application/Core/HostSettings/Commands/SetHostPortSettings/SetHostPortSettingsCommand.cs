/*
 * MediatR request for the Host's listening port and optional SSL certificate; a null port falls
 * back to 7017.
 */
using MediatR;
using ValroVo.Agent.Application.Core.HostSettings.Dtos;

namespace ValroVo.Agent.Application.Core.HostSettings.Commands.SetHostPortSettings;

public record SetHostPortSettingsCommand(int? Port) : IRequest<Unit>
{
	public int? Port { get; } = Port ?? 7017;
	public SslCertificateResource? Certificate { get; init; }
}
