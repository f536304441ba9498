/*
 * Request carrying the discovery endpoint and credentials. All three start as null despite their
 * non-nullable types, so callers have to set them.
 */
using MediatR;
using ValroVo.Agent.Application.Core.HostSettings.Dtos;

namespace ValroVo.Agent.Application.Core.HostSettings.Queries.GetErpIntegrationSettings;

public record GetErpIntegrationSettingsQuery : IRequest<ErpIntegrationSettingsResponse>
{
    public string DiscoveryEndpoint { get; set; } = default!;
    public string Username { get; set; } = default!;
    public string Password { get; set; } = default!;
}
