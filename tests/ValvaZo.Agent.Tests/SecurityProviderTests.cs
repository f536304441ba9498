/*
 * Checks the agent's security-provider settings endpoints against servers that ProvidersFixture
 * starts once for the whole class. Each request carries provider URLs that the agent then calls
 * itself. Each case checks either the returned JSON or the error code that
 * AgentFactory.ErrorCodeAsync reads from a failed response. Expected values trace back to the
 * fixture: the issuer is the provider's base URL, and the licence port and setup URI are the ones
 * the fixture passed to the provider.
 */
using System.Net;
using System.Text.Json;
using ValvaZo.Agent.CrossCutting.Core;

namespace ValvaZo.Agent.Tests;

/// <summary>
/// J11 (token info, API base) and J12 (ERP integration settings) against the security-provider
/// stand-in.
/// </summary>
public class SecurityProviderTests(AgentFactory agent, ProvidersFixture providers)
    : IClassFixture<AgentFactory>, IClassFixture<ProvidersFixture>
{
    private const string Settings = "api/host/settings";

    [Fact]
    public async Task TokenInfoReadsTheIssuedToken()
    {
        var client = agent.CreateClient();
        // The admin password matches the provider's user, so the agent should obtain a token and
        // return fields read from it.
        var info = await client.PostAsJsonAsync($"{Settings}/security-provider/token-info", TokenRequest("admin"));
        Assert.Equal(HttpStatusCode.OK, info.StatusCode);
        var token = await info.Content.ReadFromJsonAsync<JsonElement>();
        Assert.Equal(providers.SecurityProvider, token.GetProperty("issuer").GetString());
        Assert.Equal("admin", token.GetProperty("username").GetString());

        // The same request, first with a bad password and then with a JWKS path of /missing, must
        // fail with two distinct error codes, so a token failure is told apart from a key-lookup
        // failure.
        Assert.Equal("host-security-provider-settings-token-info",
            await AgentFactory.ErrorCodeAsync(await client.PostAsJsonAsync($"{Settings}/security-provider/token-info", TokenRequest("wrong"))));
        Assert.Equal("host-security-provider-settings-jwks-endpoint",
            await AgentFactory.ErrorCodeAsync(await client.PostAsJsonAsync($"{Settings}/security-provider/token-info", TokenRequest("admin", jwks: "/missing"))));
    }

    [Fact]
    public async Task ApiBaseIsValidOnlyWhereTheUsersRouteAnswers()
    {
        var client = agent.CreateClient();
        var valid = await client.PostAsJsonAsync($"{Settings}/security-provider/check-api-base", new { apiBaseUrl = providers.SecurityProvider });
        Assert.Equal(HttpStatusCode.OK, valid.StatusCode);
        Assert.True(await valid.Content.ReadFromJsonAsync<bool>());

        // Two failing cases: a path under the provider other than its base, and a port from
        // AgentFactory.FreePort that no server in this test listens on; both map to one error
        // code.
        foreach (var apiBaseUrl in new[] { $"{providers.SecurityProvider}/other", $"http://127.0.0.1:{AgentFactory.FreePort()}" })
        {
            Assert.Equal("host-security-provider-settings-check-api-base",
                await AgentFactory.ErrorCodeAsync(await client.PostAsJsonAsync($"{Settings}/security-provider/check-api-base", new { apiBaseUrl })));
        }
    }

    [Fact]
    public async Task ErpIntegrationSettingsComeFromTheDiscoveredProvider()
    {
        var response = await agent.CreateClient().PostAsJsonAsync($"{Settings}/security-provider-discoverable/erp-integration-settings",
            new { discoveryEndpoint = $"{providers.SecurityProvider}/.well-known/openid-configuration", username = "admin", password = "admin" });
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var settings = await response.Content.ReadFromJsonAsync<JsonElement>();
        Assert.Equal(providers.SecurityProvider, settings.GetProperty("issuer").GetString());
        Assert.Equal("admin", settings.GetProperty("username").GetString());
        Assert.Equal("Bearer", settings.GetProperty("tokenInfo").GetProperty("type").GetString());
        // A JWT in compact form has three dot-separated segments: header, payload and signature.
        Assert.Equal(3, settings.GetProperty("tokenInfo").GetProperty("accessToken").GetString().Split('.').Length);
        Assert.Equal("127.0.0.1", settings.GetProperty("licenseServer").GetProperty("serverIp").GetString());
        // Must be the port the fixture handed the provider through --LicenseServerPort, so the
        // value reaches the agent's reply unchanged.
        Assert.Equal(providers.LicenseServerPort, settings.GetProperty("licenseServer").GetProperty("serverPort").GetInt32());
        Assert.Equal($"{providers.SecurityProvider}/connectors", settings.GetProperty("businessObjectsConnectorUri").GetString());
        Assert.Equal(providers.IntegrationSetup, settings.GetProperty("erpIntegrationSetupUri").GetString());
    }

    [Theory]
    [InlineData("closed-port", "admin")]
    [InlineData("provider", "wrong")]
    public async Task ErpIntegrationSettingsFailWithoutDiscoveryOrToken(string endpoint, string password)
    {
        // closed-port points discovery at an unserved port; provider keeps a reachable discovery
        // URL but pairs it with a wrong password, and both cases end in the same 400 message.
        var discovery = endpoint == "provider" ? providers.SecurityProvider : $"http://127.0.0.1:{AgentFactory.FreePort()}";
        var response = await agent.CreateClient().PostAsJsonAsync($"{Settings}/security-provider-discoverable/erp-integration-settings",
            new { discoveryEndpoint = $"{discovery}/.well-known/openid-configuration", username = "admin", password });
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal(Messages.SecurityProviderDiscoveryApi_DiscoveryEndpointError,
            (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("message").GetString());
    }

    /// <summary>
    /// Builds the token-info body; the username is always admin, and jwks defaults to /jwks, so
    /// callers override it only to break key lookup.
    /// </summary>
    private object TokenRequest(string password, string jwks = "/jwks") => new
    {
        jwksUrl = $"{providers.SecurityProvider}{jwks}",
        createTokenUrl = $"{providers.SecurityProvider}/token",
        username = "admin",
        password
    };
}
