/*
 * Describes discoverable security provider settings: issuer, discovery endpoint, admin user,
 * display name, public URI, optional port, SSL certificate and license server.
 */
namespace ValroVo.Agent.Application.Core.HostSettings.Dtos;

public record SecurityProviderDiscoverableSettingsResource
{
    public string Issuer { get; init; }
    public string DiscoveryEndpoint { get; init; }
    public string AdminUsername { get; init; }
    public string DisplayName { get; init; }
    public string PublicValroVoUri { get; init; }
    public int? Port { get; init; }
    public SslCertificateResource SslCertificate { get; init; }
    public LicenseServerSettingsResource LicenseServer { get; init; }
}
