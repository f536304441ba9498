using MediatR;
using ValroVo.Agent.Application.Core.HostSettings.Helpers;

namespace ValroVo.Agent.Application.Core.HostSettings.Commands.SetPublicValroVoUri;

public record SetPublicValroVoUriCommand(string PublicValroVoUri) : IRequest<Unit>
{
	/// <summary>
	/// Settable so the handler can replace an empty value with the derived host URL and normalized
	/// scheme.
	/// </summary>
	public string PublicValroVoUri { get; set; } = PublicValroVoUri;

	/// <summary>
	/// Porta exposta (encaminhada) por um proxy reverso onde o ValroVo está rodando
	/// </summary>
	public required int Port { get; init; }

	/// <summary>
	/// Indica se o valrovo irá utilizar https
	/// </summary>
	public required bool UseHttps { get; init; }
}
