/*
 * Calls the running Host at the base URI that IHostAppBaseUriResolver returns for
 * ApplicationName.Host. It checks that the Host answers its health path, and it registers the
 * connector URL with it. Both calls report through OperationResult with localized messages and log
 * exceptions rather than throwing. GetRetryPolicy picks a policy per request: GET requests are
 * retried on transient errors, so a health check can keep trying while the Host starts, and other
 * methods are sent once.
 */
using System.Net.Http.Json;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Polly;
using Polly.Extensions.Http;
using ValroVo.Agent.Domain.Core.Common.ValueObjects;
using ValroVo.Agent.Domain.Core.HostSettings.Services;
using ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;
using ValvaZo.Agent.CrossCutting.Core;

namespace ValroVo.Agent.Provider.HttpServices.Services;

/// <summary>
/// Fala com o Host em execução, no endereço resolvido a partir das suas configurações.
/// </summary>
public class ValroVoApiService(HttpClient httpClient, IHostAppBaseUriResolver baseUriResolver, IStringLocalizer<Messages> localizer, ILogger<ValroVoApiService> logger)
    : IValroVoApiService
{
    private const string ConnectorsPath = "/api/connectors";
    /// <summary>
    /// With a fixed one-second wait, 30 retries add about 30 seconds of waiting, plus the time of
    /// 31 attempts, before the last transient failure is returned.
    /// </summary>
    private const int RetryCount = 30;

    private record RegisterConnectorsRequest(string Url);

    /// <summary>
    /// Leituras (GET) são repetidas enquanto o Host ainda sobe; as demais requisições não.
    /// </summary>
    public static IAsyncPolicy<HttpResponseMessage> GetRetryPolicy(HttpRequestMessage request)
        => request.Method == HttpMethod.Get
            ? HttpPolicyExtensions.HandleTransientHttpError()
                .WaitAndRetryAsync(RetryCount, _ => TimeSpan.FromSeconds(1))
            : Policy.NoOpAsync<HttpResponseMessage>();

    public async Task<OperationResult> EnsureConnectionAsync(string healthCheckPath, CancellationToken cancellationToken)
    {
        try
        {
            // If every attempt ends with a 5xx or 408 response, the last response comes back here
            // and is reported as a failed start. A network error on the last attempt goes to the
            // catch instead.
            using var response = await httpClient.GetAsync(GetHostUri(healthCheckPath), cancellationToken);

            return response.IsSuccessStatusCode
                ? new OperationResult(true, localizer.GetString(Messages.ValroVoApiService_ServiceIsReady))
                : new OperationResult(false, localizer.GetString(Messages.ValroVoApiService_ServiceFailedToStart));
        }
        catch (Exception e)
        {
            logger.LogError(e, "Erro ao verificar o Host em {HealthCheckPath}", healthCheckPath);
            return new OperationResult(false, localizer.GetString(Messages.ValroVoApiService_ServiceCheckError));
        }
    }

    public async Task<OperationResult> RegisterConnectorsAsync(string connectorUrl, CancellationToken cancellationToken)
    {
        // A missing URL fails without contacting the Host.
        if (string.IsNullOrEmpty(connectorUrl))
        {
            return new OperationResult(false, localizer.GetString(Messages.ValroVoApiService_MissingConnectorUrl));
        }

        try
        {
            using var response = await httpClient.PostAsJsonAsync(GetHostUri(ConnectorsPath),
                new RegisterConnectorsRequest(connectorUrl), cancellationToken);

            return response.IsSuccessStatusCode
                ? new OperationResult(true, localizer.GetString(Messages.ValroVoApiService_ConnectorRegisteredSuccess))
                : new OperationResult(false, localizer.GetString(Messages.ValroVoApiService_ConnectorRegisteredFailure));
        }
        catch (Exception e)
        {
            logger.LogError(e, "Erro ao registrar os conectores {ConnectorUrl} no Host", connectorUrl);
            return new OperationResult(false, localizer.GetString(Messages.ValroVoApiService_ConnectorRegistrationError));
        }
    }

    private Uri GetHostUri(string path) => new(baseUriResolver.GetBaseUri(ApplicationName.Host), path);
}
