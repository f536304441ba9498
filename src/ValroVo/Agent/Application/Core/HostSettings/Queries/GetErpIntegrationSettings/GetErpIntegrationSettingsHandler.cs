/*
 * Gathers ERP integration settings. It first calls a discovery API with the supplied endpoint and
 * credentials, then uses the returned metadata and its security token for follow-up calls. License
 * server settings come from the license API when the metadata holds a license URL; otherwise they
 * come from a GetLicenseServerSettingsQuery sent through the mediator. The integration setup URI
 * is fetched only when discovery supplies a setup address, and is otherwise null. The awaits run
 * one after another.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using ValroVo.Agent.Application.Core.HostSettings.Dtos;
using ValroVo.Agent.Application.Core.HostSettings.Queries.GetLicenseServerSettings;
using ValroVo.Agent.Domain.Core.HostSettings.Services;
using ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;

namespace ValroVo.Agent.Application.Core.HostSettings.Queries.GetErpIntegrationSettings;

public class GetErpIntegrationSettingsHandler(ISecurityProviderDiscoveryApi discoveryApi, ILicenseServerSettingsApi licenseServerSettingsApi, IIntegrationSetupApi integrationSetupApi, ISender sender, ILogger<GetErpIntegrationSettingsHandler> logger) : IRequestHandler<GetErpIntegrationSettingsQuery, ErpIntegrationSettingsResponse>
{
    private readonly ISecurityProviderDiscoveryApi _discoveryApi = discoveryApi;
    private readonly ILicenseServerSettingsApi _licenseServerSettingsApi = licenseServerSettingsApi;
    private readonly IIntegrationSetupApi _integrationSetupApi = integrationSetupApi;
    private readonly ISender _sender = sender;
    private readonly ILogger<GetErpIntegrationSettingsHandler> _logger = logger;

    public async Task<ErpIntegrationSettingsResponse> Handle(GetErpIntegrationSettingsQuery request, CancellationToken cancellationToken)
    {
        // Only the endpoint and username are logged, so the password stays out of the log entry.
        _logger.LogInformation("Query de consulta das informações do token do security provider: {@Request}", new { request.DiscoveryEndpoint, request.Username });

        // Every field of the response is derived from this metadata, and its SecurityToken
        // authorizes the license and setup calls below.
        var discoverableMetadata = await _discoveryApi.GetDiscoveryMetadataAsync(request.DiscoveryEndpoint, request.Username, request.Password, cancellationToken);
        return new ErpIntegrationSettingsResponse(discoverableMetadata.Issuer, discoverableMetadata.AdminUsername)
        {
            TokenInfo = new TokenInfoResponse(discoverableMetadata.SecurityToken.Type, discoverableMetadata.SecurityToken.AccessToken),
            LicenseServer = await GetLicenseServerSettingsAsync(discoverableMetadata, cancellationToken),
            BusinessObjectsConnectorUri = discoverableMetadata.BusinessObjectsConnectorUri,
            ErpIntegrationSetupUri = !string.IsNullOrEmpty(discoverableMetadata.IntegrationsSetupUri)
                ? await _integrationSetupApi.GetIntegrationUriAsync(discoverableMetadata.IntegrationsSetupUri, discoverableMetadata.SecurityToken, cancellationToken)
                : null
        };
    }

    /// <summary>
    /// A null or empty LicenseInfoUrl falls back to the mediator query. Otherwise the remote
    /// settings are converted with LicenseServerSettingsResource.Map. Either branch may yield null,
    /// as the return type allows.
    /// </summary>
    private async Task<LicenseServerSettingsResource?> GetLicenseServerSettingsAsync(HostSettingsSecurityProviderDiscoverable discoverableMetadata, CancellationToken cancellationToken) 
        => string.IsNullOrEmpty(discoverableMetadata.LicenseInfoUrl) 
            ? await _sender.Send(new GetLicenseServerSettingsQuery(), cancellationToken) 
            : LicenseServerSettingsResource.Map(await _licenseServerSettingsApi.GetSettingsAsync(discoverableMetadata.LicenseInfoUrl, discoverableMetadata.SecurityToken, cancellationToken));
}
