/*
 * A MediatR request that carries a discoverable security provider settings resource and completes
 * with Unit instead of a result.
 */
using MediatR;
using ValroVo.Agent.Application.Core.HostSettings.Dtos;

namespace ValroVo.Agent.Application.Core.HostSettings.Commands.SetSecurityProviderDiscoverableSettings;

public record SetSecurityProviderDiscoverableSettingsCommand(SecurityProviderDiscoverableSettingsResource Data)
    : IRequest<Unit>;
