/*
 * Configures the ERP integration in two steps. GetIntegrationUriAsync uses the security token to
 * read the address where the integration is set up, and ConfigureIntegrationEndpointsAsync posts
 * the Host's public and health URIs to that address. The read throws through the base class on any
 * failure. The post turns every outcome into an OperationResult with a localized message, and it
 * logs failures instead of throwing.
 */
using System.Net.Http.Json;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using ValroVo.Agent.Domain.Core.HostSettings.Services;
using ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;
using ValvaZo.Agent.CrossCutting.Core;

namespace ValroVo.Agent.Provider.HttpServices.Services;

/// <summary>
/// Configura a integração com o ERP: descobre o endereço de configuração e informa a ele os
/// endereços público e de saúde do Host.
/// </summary>
public class IntegrationSetupApi(HttpClient httpClient, IStringLocalizer<Messages> localizer, ILogger<IntegrationSetupApi> logger)
    : BaseHttpClientService(httpClient, localizer), IIntegrationSetupApi
{
    private record IntegrationUriResponse(string Uri);

    private record IntegrationEndpointsRequest(string PublicUri, string? HealthCheckUri);

    public async Task<string> GetIntegrationUriAsync(string integrationsUri, SecurityToken securityToken, CancellationToken cancellationToken)
        => (await GetAuthorizedAsync<IntegrationUriResponse>(integrationsUri, securityToken, cancellationToken)).Uri;

    /// <summary>
    /// Nunca lança exceção: o resultado diz se a integração foi configurada.
    /// </summary>
    public async Task<OperationResult> ConfigureIntegrationEndpointsAsync(string integrationSetupUri, string publicUri, string healthCheckUri, CancellationToken cancellationToken)
    {
        // A null or empty address returns failure before any request is made, so nothing is
        // logged.
        if (string.IsNullOrEmpty(integrationSetupUri))
        {
            return new OperationResult(false, Localizer.GetString(Messages.IntegrationSetupApi_MissingIntegrationSetupUrl));
        }

        try
        {
            // This post sends no Authorization header, unlike the authorized read that returned
            // the address.
            using var response = await HttpClient.PostAsJsonAsync(integrationSetupUri,
                new IntegrationEndpointsRequest(publicUri, healthCheckUri), cancellationToken);

            // A reply arrived but its status was not 2xx. It is logged as a warning with the
            // status code, while exceptions in the catch below are logged as errors.
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("Configuração da integração recusada: {StatusCode}", response.StatusCode);
                return new OperationResult(false, Localizer.GetString(Messages.IntegrationSetupApi_IntegrationFailure));
            }

            return new OperationResult(true, Localizer.GetString(Messages.IntegrationSetupApi_IntegrationSuccess));
        }
        catch (Exception e)
        {
            logger.LogError(e, "Erro na configuração da integração em {IntegrationSetupUri}", integrationSetupUri);
            return new OperationResult(false, Localizer.GetString(Messages.IntegrationSetupApi_IntegrationError));
        }
    }
}
