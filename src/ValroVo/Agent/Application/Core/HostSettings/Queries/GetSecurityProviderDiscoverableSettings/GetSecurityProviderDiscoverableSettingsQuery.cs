/*
 * Parameterless request for the security provider discoverable settings resource.
 */
using MediatR;
using ValroVo.Agent.Application.Core.HostSettings.Dtos;

namespace ValroVo.Agent.Application.Core.HostSettings.Queries.GetSecurityProviderDiscoverableSettings;

public record GetSecurityProviderDiscoverableSettingsQuery
    : IRequest<SecurityProviderDiscoverableSettingsResource>;
