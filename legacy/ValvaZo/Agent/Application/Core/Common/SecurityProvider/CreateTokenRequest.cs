/*
 * Carries username and password credentials for an OAuth-style password-grant token request,
 * naming every field for both Refit form encoding and Newtonsoft JSON.
 */
using Newtonsoft.Json;
using Refit;

namespace ValvaZo.Agent.Application.Core.Common.SecurityProvider
{
    public class CreateTokenRequest
    {
        [AliasAs("username")]
        [JsonProperty("username")]
        public string Username { get; set; }

        [AliasAs("password")]
        [JsonProperty("password")]
        public string Password { get; set; }

        /// <summary>
        /// GrantType is get-only and always sends "password", so callers cannot change it.
        /// </summary>
        [AliasAs("grant_type")]
        [JsonProperty("grant_type")]
        public string GrantType { get; } = "password";

        public CreateTokenRequest(string username, string password)
        {
            Username = username;
            Password = password;
        }
    }
}
