/*
 * Returns ERP integration settings: Issuer and Username are required positional values, while the
 * token, both URIs and the license server may stay null.
 */
namespace ValroVo.Agent.Application.Core.HostSettings.Dtos;

public record ErpIntegrationSettingsResponse(string Issuer, string Username)
{
    public TokenInfoResponse? TokenInfo { get; init; }
    public string? BusinessObjectsConnectorUri { get; init; }
    public string? ErpIntegrationSetupUri { get; init; }
    public LicenseServerSettingsResource? LicenseServer { get; init; }
}
