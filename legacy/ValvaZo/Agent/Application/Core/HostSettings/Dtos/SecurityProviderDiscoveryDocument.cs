/*
 * Holds the token_endpoint read from a provider's discovery document and builds the POST that asks
 * that endpoint for a token, with the payload serialized as UTF-8 JSON.
 */
using Newtonsoft.Json;
using System.Text;
using ValvaZo.Agent.Application.Core.Common.SecurityProvider;

namespace ValvaZo.Agent.Application.Core.HostSettings.Dtos
{
    public record SecurityProviderDiscoveryDocument
    {
        [JsonProperty("token_endpoint")]
        public string? TokenEndpoint { get; set; }

        /// <summary>
        /// Null members of the payload are left out of the JSON rather than sent as null.
        /// </summary>
        private static readonly JsonSerializerSettings s_jsonSerializerSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        /// <summary>
        /// A null TokenEndpoint makes the Uri constructor throw.
        /// </summary>
        public HttpRequestMessage CreateTokenRequest(CreateTokenRequest payload)
        {
            // The credentials travel in the body only, never in the URL.
            var url = new Uri(TokenEndpoint);

            var serializedPayload = JsonConvert.SerializeObject(payload, s_jsonSerializerSettings);

            // Each call returns a new request message, since one message can be sent only once.
            return new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(serializedPayload, Encoding.UTF8, "application/json"),
                Headers = { { "User-Agent", "valvazo-agent" } }
            };
        }
    }
}
