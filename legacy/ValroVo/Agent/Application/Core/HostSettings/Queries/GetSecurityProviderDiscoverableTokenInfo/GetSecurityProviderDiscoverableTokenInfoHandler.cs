/*
 * MediatR handler that finds a security provider's token endpoint through its discovery document,
 * requests a token with the query's username and password, and reports who issued the token and
 * whom it names. Handle runs the steps in order: GET the discovery endpoint, turn the response
 * into a document or an error, build the token POST from the document, send it, and turn that
 * response into the resource or an error. The first error returned stops the chain. Any exception
 * thrown along the way, from HTTP or JSON, is logged and mapped to one ErrorMessage with the same
 * code, carrying the chain of exception messages as DetailedMessage.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Text.Json;
using MediatR;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using OneOf;
using ValroVo.Agent.Application.Core.HostSettings.Queries.GetSecurityProviderTokenInfo;
using ValvaZo.Agent.Application.Core.Common.Dtos;
using ValvaZo.Agent.Application.Core.Common.SecurityProvider;
using ValvaZo.Agent.Application.Core.HostSettings.Dtos;
using ValvaZo.Agent.CrossCutting.Core;
using ValvaZo.Agent.Provider.UpdateManager.ClientApi.Entities;

namespace ValroVo.Agent.Application.Core.HostSettings.Queries.GetSecurityProviderDiscoverableTokenInfo
{
    public class GetSecurityProviderDiscoverableTokenInfoHandler : IRequestHandler<GetSecurityProviderDiscoverableTokenInfoQuery, OneOf<SecurityProviderTokenInfoResource, ErrorMessage>>
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IStringLocalizer<Messages> _localizer;
        private readonly ILogger<GetSecurityProviderTokenInfoHandler> _logger;

        public GetSecurityProviderDiscoverableTokenInfoHandler(IHttpClientFactory httpClientFactory, IStringLocalizer<Messages> localizer, ILogger<GetSecurityProviderTokenInfoHandler> logger)
        {
            _httpClientFactory = httpClientFactory;
            _localizer = localizer;
            _logger = logger;
        }

        public async Task<OneOf<SecurityProviderTokenInfoResource, ErrorMessage>> Handle(GetSecurityProviderDiscoverableTokenInfoQuery request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Query de consulta das informações do token do security provider: {@Request}", new { request.DiscoveryEndpoint, request.Username });

            try
            {
                var discoveryResponse = await ExecuteDiscoveryDocumentRequest(request.DiscoveryEndpoint);
                var discoveryResponseResult = await HandleDiscoveryResponseAsync(discoveryResponse);

                // IsT1 means the discovery step produced an ErrorMessage; it is returned as is,
                // and no token request is sent.
                if (discoveryResponseResult.IsT1)
                    return discoveryResponseResult.AsT1;

                var createTokenRequest = new CreateTokenRequest(request.Username, request.Password);
                // The document builds the POST to its token_endpoint from the username and
                // password.
                var tokenRequest = discoveryResponseResult.AsT0.CreateTokenRequest(createTokenRequest);

                var tokenResponse = await ExecuteTokenRequest(tokenRequest);
                var tokenResponseResult = await HandleTokenResponseAsync(tokenResponse);

                if (tokenResponseResult.IsT1)
                    return tokenResponseResult.AsT1;

                return tokenResponseResult.AsT0;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Falha no teste de conexão ao provedor de segurança");

                return new ErrorMessage
                {
                    Code = "host-security-provider-settings-token-info",
                    Message = _localizer.GetString(Messages.host_security_provider_settings_token_info),
                    DetailedMessage = ex.GetAllMessages()
                };
            }
        }
        /// <summary>
        /// Protected and virtual, so a derived class can replace the GET; the named client is
        /// disposed when this method ends, while the response goes to the caller.
        /// </summary>
        protected async virtual Task<HttpResponseMessage> ExecuteDiscoveryDocumentRequest(string discoveryDocumentUri)
        {
            using var client = _httpClientFactory.CreateClient(nameof(GetSecurityProviderDiscoverableTokenInfoHandler));
            return await client.GetAsync(discoveryDocumentUri);
        }

        /// <summary>
        /// Only HTTP 200 counts as success here; any other status reads the body as an
        /// ErrorResponse for the log and returns an ErrorMessage with no DetailedMessage. A 200
        /// body is deserialized into the document, which must carry token_endpoint for the next
        /// step.
        /// </summary>
        private async Task<OneOf<SecurityProviderDiscoveryDocument, ErrorMessage>> HandleDiscoveryResponseAsync(HttpResponseMessage response)
        {
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                var securityProviderResponse = JsonConvert.DeserializeObject<ErrorResponse>(await response.Content.ReadAsStringAsync());
                _logger.LogError("Erro ao gerar ler informações do DiscoveryEndpoint. {Code} : {Message}", securityProviderResponse.Code, securityProviderResponse.Message);

                return new ErrorMessage
                {
                    Code = "host-security-provider-settings-token-info",
                    Message = _localizer.GetString(Messages.host_security_provider_settings_token_info),
                };
            }

            return JsonConvert.DeserializeObject<SecurityProviderDiscoveryDocument>(await response.Content.ReadAsStringAsync());
        }
        /// <summary>
        /// Protected and virtual like the discovery GET, so a derived class can replace how the
        /// token request is sent.
        /// </summary>
        protected async virtual Task<HttpResponseMessage> ExecuteTokenRequest(HttpRequestMessage tokenRequest)
        {
            using var client = _httpClientFactory.CreateClient(nameof(GetSecurityProviderDiscoverableTokenInfoHandler));
            return await client.SendAsync(tokenRequest);
        }

        /// <summary>
        /// Accepts 200 or 201 as success; any other status, e.g. 401, is logged from the
        /// ErrorResponse body and mapped to the shared error code.
        /// </summary>
        private async Task<OneOf<SecurityProviderTokenInfoResource, ErrorMessage>> HandleTokenResponseAsync(HttpResponseMessage response)
        {
            if (response.StatusCode != System.Net.HttpStatusCode.OK && response.StatusCode != System.Net.HttpStatusCode.Created)
            {
                var securityProviderResponse = JsonConvert.DeserializeObject<ErrorResponse>(await response.Content.ReadAsStringAsync());
                _logger.LogError("Erro ao gerar token de segurança. {Code} : {Message}", securityProviderResponse.Code, securityProviderResponse.Message);

                return new ErrorMessage
                {
                    Code = "host-security-provider-settings-token-info",
                    Message = _localizer.GetString(Messages.host_security_provider_settings_token_info),
                };
            }

            // The token response body is deserialized and its security token read; that token's
            // Issuer and Subject become the resource's Issuer and Username.
            var createTokenResponse = JsonConvert.DeserializeObject<CreateTokenResponse>(await response.Content.ReadAsStringAsync());
            var securityToken = createTokenResponse.GetSecurityToken();

            return new SecurityProviderTokenInfoResource
            {
                Issuer = securityToken.Issuer,
                Username = securityToken.Subject
            };
        }
    }
}
