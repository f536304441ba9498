/*
 * Drives the finish step of the set-up against a running Host and the providers fixture. It checks
 * the three reported statuses and what each step left behind: the connector list at the Host and
 * the endpoints recorded by the integration set-up. StatusesAsync requires a 200 answer and
 * flattens each status object to an (isSuccess, message) pair, which the tests compare with the
 * agent's message resources.
 */
using System.Net;
using System.Text.Json;
using ValvaZo.Agent.CrossCutting.Core;

namespace ValvaZo.Agent.Tests;

/// <summary>
/// J14: finishing the set-up starts the Host stand-in, registers the connectors at it and
/// configures the ERP integration replacement.
/// </summary>
public class FinishTests(HostFixture host, ProvidersFixture providers)
    : IClassFixture<HostFixture>, IClassFixture<ProvidersFixture>
{
    private const string Finish = "api/host/settings/finish";
    private const string PublicUri = "https://valrovo.example.test:7017";

    [Fact]
    public async Task FinishStartsTheHostRegistersConnectorsAndConfiguresTheIntegration()
    {
        // Stopping the Host first means a ready valroVoStatus shows that finish started it again.
        await host.Client.PostAsync("api/host/manager/stop", null);
        var connector = $"{providers.SecurityProvider}/connectors";
        var response = await host.Client.PostAsJsonAsync(Finish,
            new { connectorUri = connector, erpIntegrationSetupUri = providers.IntegrationSetup, valroVoPublicUri = PublicUri });

        var statuses = await StatusesAsync(response);
        Assert.Equal((true, Messages.ValroVoApiService_ServiceIsReady), statuses["valroVoStatus"]);
        Assert.Equal((true, Messages.ValroVoApiService_ConnectorRegisteredSuccess), statuses["connectorSetupStatus"]);
        Assert.Equal((true, Messages.IntegrationSetupApi_IntegrationSuccess), statuses["erpIntegrationStatus"]);

        using var http = new HttpClient();
        // The Host on its own port must list exactly the one connector that finish registered.
        Assert.Equal([connector], await http.GetFromJsonAsync<string[]>($"http://127.0.0.1:{host.HostPort}/api/connectors"));
        var recorded = await http.GetFromJsonAsync<JsonElement[]>(providers.IntegrationSetup);
        Assert.Contains(recorded, endpoints => endpoints.GetProperty("publicUri").GetString() == PublicUri
            && endpoints.GetProperty("healthCheckUri").GetString() == $"{PublicUri}/_/health/readiness");
    }

    [Fact]
    public async Task FinishWithoutConnectorOrIntegrationOnlyStartsTheHost()
    {
        // Empty connector and integration URIs are not errors. The Host still starts, and the two
        // steps report false with their missing-URL messages.
        var response = await host.Client.PostAsJsonAsync(Finish, new { connectorUri = "", erpIntegrationSetupUri = "", valroVoPublicUri = PublicUri });

        var statuses = await StatusesAsync(response);
        Assert.Equal((true, Messages.ValroVoApiService_ServiceIsReady), statuses["valroVoStatus"]);
        Assert.Equal((false, Messages.ValroVoApiService_MissingConnectorUrl), statuses["connectorSetupStatus"]);
        Assert.Equal((false, Messages.IntegrationSetupApi_MissingIntegrationSetupUrl), statuses["erpIntegrationStatus"]);
    }

    [Fact]
    public async Task FinishRefusesAnInvalidPublicUri()
    {
        var response = await host.Client.PostAsJsonAsync(Finish, new { connectorUri = "", erpIntegrationSetupUri = "", valroVoPublicUri = "not a uri" });

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        var error = await response.Content.ReadFromJsonAsync<JsonElement>();
        // This validation error has its own shape: details sit under errorDetails, and the message
        // is formatted with the property name ValroVoPublicUri.
        Assert.Equal("finish-host-settings.invalid-request-data", error.GetProperty("code").GetString());
        Assert.Equal(string.Format(Messages.FinishHostSettingsRequestValidator_MustBeAValidAbsoluteUri, "ValroVoPublicUri"),
            error.GetProperty("errorDetails")[0].GetProperty("message").GetString());
    }

    private static async Task<Dictionary<string, (bool, string)>> StatusesAsync(HttpResponseMessage response)
    {
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return (await response.Content.ReadFromJsonAsync<Dictionary<string, JsonElement>>())
            .ToDictionary(pair => pair.Key, pair => (pair.Value.GetProperty("isSuccess").GetBoolean(), pair.Value.GetProperty("message").GetString()));
    }
}
