/*
 * MediatR request that carries a database provider settings resource to its handler, whose reply
 * is either a bool or an ErrorMessage, as the OneOf result type declares.
 */
using MediatR;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Application.Core.HostSettings.Dtos;

namespace ValroVo.Agent.Application.Core.HostSettings.Commands.SetDatabaseProviderSettings;

public record SetDatabaseProviderSettingsCommand : IRequest<OneOf<bool, ErrorMessage>>
{
	public SetDatabaseProviderSettingsCommand(DatabaseProviderSettingsResource data)
	{
		Data = data;
	}

	public DatabaseProviderSettingsResource Data { get; }
}
