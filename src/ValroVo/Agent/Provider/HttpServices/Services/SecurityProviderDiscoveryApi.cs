/*
 * Turns a discovery URL and a user's credentials into the host's security-provider settings. It
 * fetches the discovery document, posts the credentials to the token endpoint named in that
 * document, and builds the settings from the token and the document together. The JWT's issuer and
 * subject are preferred, and the document's issuer and the given username are used when they are
 * missing. Any failure along the way is logged as a warning and rethrown as one localized
 * UserFriendlyException.
 */
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using ValroVo.Agent.Application.Core.Common.SecurityProvider;
using ValroVo.Agent.Domain.Core.Common.Exceptions;
using ValroVo.Agent.Domain.Core.Common.Helpers;
using ValroVo.Agent.Domain.Core.HostSettings.Services;
using ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;
using ValvaZo.Agent.CrossCutting.Core;

namespace ValroVo.Agent.Provider.HttpServices.Services;

/// <summary>
/// Lê o documento de descoberta do provedor de segurança e obtém um token com as credenciais do
/// usuário.
/// </summary>
public class SecurityProviderDiscoveryApi(HttpClient httpClient, IStringLocalizer<Messages> localizer, ILogger<SecurityProviderDiscoveryApi> logger)
    : ISecurityProviderDiscoveryApi
{
    /// <summary>
    /// The JSON names match the document's snake_case keys. TokenEndpoint is used for the next
    /// request, and the other values are copied into the result and may be null.
    /// </summary>
    private record DiscoveryDocument(
        [property: JsonPropertyName("issuer")] string? Issuer,
        [property: JsonPropertyName("token_endpoint")] string TokenEndpoint,
        [property: JsonPropertyName("license_info_endpoint")] string? LicenseInfoEndpoint,
        [property: JsonPropertyName("business_objects_connector_uri")] string? BusinessObjectsConnectorUri,
        [property: JsonPropertyName("integrations_endpoint")] string? IntegrationsEndpoint);

    public async Task<HostSettingsSecurityProviderDiscoverable> GetDiscoveryMetadataAsync(string discoveryUrl, string username, string password, CancellationToken cancellationToken)
    {
        try
        {
            var document = (await httpClient.GetFromJsonAsync<DiscoveryDocument>(discoveryUrl, cancellationToken))!;

            // O token é pedido como no teste de token: credenciais no corpo.
            var tokenRequest = new CreateTokenRequest(username, password);
            using var response = await httpClient.PostAsJsonAsync(document.TokenEndpoint, tokenRequest, cancellationToken);
            // A rejected login, such as a 400 from the token endpoint, throws here and is reported
            // as the same discovery error.
            response.EnsureSuccessStatusCode();
            var token = (await response.Content.ReadFromJsonAsync<CreateTokenResponse>(cancellationToken))!;
            // The ?. uses below allow this to be null. In that case the document's issuer and the
            // entered username are used.
            var jwt = token.GetSecurityToken();

            return new HostSettingsSecurityProviderDiscoverable
            {
                Issuer = jwt?.Issuer ?? document.Issuer,
                AdminUsername = jwt?.Subject ?? username,
                DiscoveryEndpoint = discoveryUrl,
                SecurityToken = new SecurityToken(token.TokenType, token.AccessToken),
                LicenseInfoUrl = document.LicenseInfoEndpoint,
                BusinessObjectsConnectorUri = document.BusinessObjectsConnectorUri,
                IntegrationsSetupUri = document.IntegrationsEndpoint
            };
        }
        catch (Exception e)
        {
            logger.LogWarning(e, "Falha na consulta ao endpoint de descoberta {DiscoveryUrl}", discoveryUrl);
            // The error code stays fixed for callers while the message is localized.
            // DetailedMessage keeps every inner message.
            throw new UserFriendlyException("security-provider-discovery-api.discovery-endpoint-error",
                localizer.GetString(Messages.SecurityProviderDiscoveryApi_DiscoveryEndpointError))
            {
                DetailedMessage = e.GetAllMessages()
            };
        }
    }
}
