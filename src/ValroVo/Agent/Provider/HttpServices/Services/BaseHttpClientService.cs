/*
 * Gives typed HTTP clients one way to read JSON with a token. A subclass passes a URI and a
 * SecurityToken, and GetAuthorizedAsync sends the GET, checks the status and deserializes the
 * body. Any failure (transport, status, parsing or cancellation) becomes one localized
 * UserFriendlyException, and the full exception chain is kept in DetailedMessage.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Microsoft.Extensions.Localization;
using ValroVo.Agent.Domain.Core.Common.Exceptions;
using ValroVo.Agent.Domain.Core.Common.Helpers;
using ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;
using ValvaZo.Agent.CrossCutting.Core;

namespace ValroVo.Agent.Provider.HttpServices.Services;

/// <summary>
/// Base dos clientes HTTP tipados: leituras autorizadas com o token do provedor de segurança.
/// </summary>
public abstract class BaseHttpClientService(HttpClient httpClient, IStringLocalizer<Messages> localizer)
{
    protected HttpClient HttpClient { get; } = httpClient;
    protected IStringLocalizer<Messages> Localizer { get; } = localizer;

    /// <summary>
    /// GET autorizado que lê o corpo JSON; qualquer falha vira <see cref="UserFriendlyException"/>.
    /// </summary>
    protected async Task<T> GetAuthorizedAsync<T>(string uri, SecurityToken securityToken, CancellationToken cancellationToken)
    {
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, uri);
            // The scheme comes from the token's Type, so Type "Bearer" with token "abc" sends
            // "Authorization: Bearer abc".
            request.Headers.Authorization = new AuthenticationHeaderValue(securityToken.Type, securityToken.AccessToken);
            using var response = await HttpClient.SendAsync(request, cancellationToken);
            // A non-2xx status throws here and is handled by the catch below, in the same way as a
            // network error.
            response.EnsureSuccessStatusCode();
            return (await response.Content.ReadFromJsonAsync<T>(cancellationToken))!;
        }
        catch (Exception e)
        {
            throw new UserFriendlyException("base-http-client-service.http-request-failed",
                Localizer.GetString(Messages.BaseHttpClientService_HttpRequestFailed))
            {
                DetailedMessage = e.GetAllMessages()
            };
        }
    }
}
