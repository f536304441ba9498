/*
 * Checks credentials against a security provider found through an OpenID-style discovery document
 * and reports the token's issuer and subject. Handle first GETs the discovery endpoint and parses
 * the document. It then has the document build the token HTTP request from the username and
 * password, sends it, and decodes the returned token. Each step returns early with an ErrorMessage
 * on a non-accepted status, and any exception thrown along the way becomes an error carrying the
 * exception text. Both HTTP calls are protected virtual, so a subclass can replace the network
 * without touching the parsing.
 */
using MediatR;
using ValvaZo.Agent.Application.Core.Common;
using ValvaZo.Agent.Application.Core.HostSettings.Dtos;
using ValvaZo.Agent.CrossCutting.Core;
using ValvaZo.UpdateManager.ClientApi.Entities;
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using static System.Environment;
using OneOf;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Application.Core.Common.SecurityProvider;
using ValvaZo.Agent.Application.Core.HostSettings.Queries.GetSecurityProviderDiscoverableTokenInfo;

namespace ValvaZo.Agent.Application.Core.HostSettings.Queries.GetSecurityProviderTokenInfo
{
public class GetSecurityProviderDiscoverableTokenInfoHandler : IRequestHandler<GetSecurityProviderDiscoverableTokenInfoQuery, OneOf<SecurityProviderTokenInfoResource, ErrorMessage>>
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IStringLocalizer<Messages> _localizer;
        /// <summary>
        /// The logger's category type is GetSecurityProviderTokenInfoHandler, so these entries are
        /// grouped under that handler's category.
        /// </summary>
        private readonly ILogger<GetSecurityProviderTokenInfoHandler> _logger;

        public GetSecurityProviderDiscoverableTokenInfoHandler(
            IHttpClientFactory httpClientFactory,
            IStringLocalizer<Messages> localizer,
            ILogger<GetSecurityProviderTokenInfoHandler> logger
        )
        {
            _httpClientFactory = httpClientFactory;
            _localizer = localizer;
            _logger = logger;
        }

        public async Task<OneOf<SecurityProviderTokenInfoResource, ErrorMessage>> Handle(
            GetSecurityProviderDiscoverableTokenInfoQuery request,
            CancellationToken cancellationToken
        )
        {
            // Only the endpoint and username are logged; the password on the request is left out
            // of the anonymous object.
            _logger.LogInformation("Query de consulta das informações do token do security provider : {0}{1}",
                NewLine,
                JsonConvert.SerializeObject(
                    new
                    {
                        request.DiscoveryEndpoint,
                        request.Username
                    }, Formatting.Indented));

            // Everything inside, including HTTP failures, JSON parse errors and null dereferences
            // in the response handlers, ends in the catch below instead of propagating.
            try
            {
                var discoveryDocumentResponse = await ExecuteDiscoveryDocumentRequest(request.DiscoveryEndpoint);
                OneOf<SecurityProviderDiscoveryDocument, ErrorMessage> discoveryApiResponse =
                    await HandleDiscoveryResponseAsync(discoveryDocumentResponse);
                // A failed discovery stops the flow before any credentials are sent.
                if (discoveryApiResponse.IsT1)
                {
                    return discoveryApiResponse.AsT1;
                }

                var currentTokenRequest = new CreateTokenRequest(request.Username, request.Password);
                // The parsed discovery document turns the credentials into the HttpRequestMessage
                // for its token endpoint.
                var tokenRequest = discoveryApiResponse.AsT0.CreateTokenRequest(currentTokenRequest);

                HttpResponseMessage tokenResponse = await ExecuteTokenRequest(tokenRequest);
                OneOf<SecurityProviderTokenInfoResource, ErrorMessage> tokenApiResponse =
                    await HandleTokenResponseAsync(
                        tokenResponse);
                // IsT1 means the token call was rejected; the error from HandleTokenResponseAsync
                // is returned as is.
                if (tokenApiResponse.IsT1)
                {
                    return tokenApiResponse.AsT1;
                }

                return tokenApiResponse.AsT0;
            }
            catch (Exception ex)
            {
                // Same code and localized message as the status-based failures, but
                // DetailedMessage carries the exception text, which distinguishes thrown failures
                // from rejected responses.
                return new ErrorMessage
                {
                    Code = "host-security-provider-settings-token-info",
                    Message = _localizer.GetString(Messages.host_security_provider_settings_token_info),
                    DetailedMessage = ex.Message
                };
            }
        }

        /// <summary>
        /// Virtual so a derived class can supply a canned response. The client is named after this
        /// handler, so any named configuration registered under that name applies.
        /// </summary>
        protected virtual async Task<HttpResponseMessage> ExecuteDiscoveryDocumentRequest(
            string discoveryDocumentUri
        )
        {
            // The client is disposed after the call, while the returned response is left to the
            // caller.
            using var client = _httpClientFactory.CreateClient(nameof(GetSecurityProviderDiscoverableTokenInfoHandler));
            return await client.GetAsync(discoveryDocumentUri);
        }

        private async Task<OneOf<SecurityProviderDiscoveryDocument, ErrorMessage>> HandleDiscoveryResponseAsync(
            HttpResponseMessage response
        )
        {
            // Only 200 is accepted here; any other status, such as 404, is treated as a failure.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                // The error body is assumed to be JSON in ErrorResponse shape. A body that fails
                // to parse throws, and an empty body yields null so that content.Code throws; both
                // end in Handle's catch.
                var content = JsonConvert.DeserializeObject<ErrorResponse>(await response.Content.ReadAsStringAsync());
                _logger.LogError(
                    "Erro ao gerar ler informações do DiscoveryEndpoint. {Code} : {Message}",
                    content.Code,
                    content.Message);

                // No DetailedMessage here, so the provider's own code and message reach only the
                // log.
                return new ErrorMessage
                {
                    Code = "host-security-provider-settings-token-info",
                    Message = _localizer.GetString(Messages.host_security_provider_settings_token_info)
                };
            }

            // The document is returned through the implicit OneOf conversion to its success
            // branch.
            return JsonConvert.DeserializeObject<SecurityProviderDiscoveryDocument>(
                    await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Virtual for the same reason as the discovery call; it sends the prebuilt request as is,
        /// with no cancellation token.
        /// </summary>
        protected virtual async Task<HttpResponseMessage> ExecuteTokenRequest(
            HttpRequestMessage tokenRequest
        )
        {
            using var client = _httpClientFactory.CreateClient(nameof(GetSecurityProviderDiscoverableTokenInfoHandler));
            return await client.SendAsync(tokenRequest);
        }

        private async Task<OneOf<SecurityProviderTokenInfoResource, ErrorMessage>> HandleTokenResponseAsync(
            HttpResponseMessage response
        )
        {
            // Both 200 and 201 are accepted for token creation, unlike discovery, which accepts
            // only 200.
            if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.Created)
            {
                var content = JsonConvert.DeserializeObject<ErrorResponse>(await response.Content.ReadAsStringAsync());
                _logger.LogError(
                    "Erro ao gerar token de segurança. {Code} : {Message}",
                    content.Code,
                    content.Message);

                return new ErrorMessage
                {
                    Code = "host-security-provider-settings-token-info",
                    Message = _localizer.GetString(Messages.host_security_provider_settings_token_info)
                };
            }

            var createTokenResponse =
                JsonConvert.DeserializeObject<CreateTokenResponse>(await response.Content.ReadAsStringAsync());

            // The token is decoded from the response to read its claims; Issuer and Subject are
            // copied out.
            var securityToken = createTokenResponse.GetSecurityToken();

            // The token's subject is reported as Username, so the caller can compare it with the
            // name that was submitted.
            return new SecurityProviderTokenInfoResource
            {
                Issuer = securityToken.Issuer,
                Username = securityToken.Subject
            };
        }
    }
}
