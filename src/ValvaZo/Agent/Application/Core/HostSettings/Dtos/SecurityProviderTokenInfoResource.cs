/*
 * Record holding a token issuer and a username as settable properties.
 */
namespace ValvaZo.Agent.Application.Core.HostSettings.Dtos;

public record SecurityProviderTokenInfoResource
{
    public string Issuer { get; set; }
    public string Username { get; set; }
}
