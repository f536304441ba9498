/*
 * Checks the Host as run by the agent with two deployments from UpdatedHostFixture, 1.1.0 and
 * 1.0.0. It covers stopping and starting the Host, switching between deployments, reading each
 * deployment's logs, and the update history. The fixture is shared by the class, so the start test
 * ends by running the newest deployment again, leaving 1.1.0 running for the other tests.
 */
using System.Net;
using System.Text.Json;

namespace ValvaZo.Agent.Tests;

/// <summary>
/// J6-J8: running the Host, its deployments with their logs, and the update history.
/// </summary>
public class HostTests(UpdatedHostFixture host) : IClassFixture<UpdatedHostFixture>
{
    private const string Manager = "api/host/manager";

    [Fact]
    public async Task StopStartAndReportTheCurrentDeployment()
    {
        var client = host.Client;
        // The list pattern requires exactly two deployments and takes them newest first, as the
        // deployments test also asserts.
        var (newest, older) = (await host.DeploymentsAsync()) is [var a, var b] ? (a, b) : throw new Exception();
        // The setting is patched before the restart, so the environment read from the restarted
        // Host must include it.
        await client.PatchAsJsonAsync("api/agent/v1/applications/valrovo-core/settings",
            new Dictionary<string, string> { ["Smtp__Host"] = "mail.local" });

        Assert.Equal(HttpStatusCode.NoContent, (await client.PostAsync($"{Manager}/stop", null)).StatusCode);
        Assert.False(await host.HostAnswersAsync());
        // With the Host stopped there is no current deployment, answered as 204 No Content.
        Assert.Equal(HttpStatusCode.NoContent, (await client.GetAsync($"{Manager}/current-deployment")).StatusCode);

        // Start without a deployment id runs the newest deployment.
        Assert.Equal(HttpStatusCode.NoContent, (await client.PostAsync($"{Manager}/start", null)).StatusCode);
        await host.HealthAsync("1.1.0");
        Assert.Equal(newest, await client.GetFromJsonAsync<HostFixture.Deployment>($"{Manager}/current-deployment"));
        Assert.Equal(host.HostPort, await client.GetFromJsonAsync<int>($"{Manager}/current-deployment-port"));
        using (var http = new HttpClient())
        {
            var environment = await http.GetFromJsonAsync<Dictionary<string, string>>($"http://127.0.0.1:{host.HostPort}/_/environment");
            Assert.Equal("mail.local", environment["Smtp__Host"]);
            // URLS still holds the address HostFixture stored before the first deployment.
            Assert.Equal($"http://127.0.0.1:{host.HostPort}", environment["URLS"]);
        }

        Assert.Equal(HttpStatusCode.NoContent, (await client.PostAsync($"{Manager}/start?deploymentId={older.Id}", null)).StatusCode);
        await host.HealthAsync("1.0.0");
        Assert.Equal(older, await client.GetFromJsonAsync<HostFixture.Deployment>($"{Manager}/current-deployment"));

        await client.PostAsync($"{Manager}/start?deploymentId={newest.Id}", null);
        await host.HealthAsync("1.1.0");
        // A deployment id that matches no deployment is refused with the start-host error code.
        Assert.Equal("start-host", await AgentFactory.ErrorCodeAsync(await client.PostAsync($"{Manager}/start?deploymentId={Guid.NewGuid()}", null)));
    }

    [Fact]
    public async Task DeploymentsWithTheirLogsAndLogFolder()
    {
        var client = host.Client;
        var deployments = await host.DeploymentsAsync();
        Assert.Equal(["1.1.0", "1.0.0"], deployments.Select(deployment => deployment.Version));

        var newest = deployments[0];
        Assert.Contains("Host 1.1.0 em execução", await client.GetStringAsync($"api/host/deployments/{newest.Id}/logs"));
        // The logs path is the deployment's work directory plus /logs.
        Assert.Equal($"{newest.WorkDirectory}/logs", await client.GetStringAsync($"api/host/deployments/{newest.Id}/logs-path"));

        var unknown = Guid.NewGuid();
        Assert.Equal("get-host-logs", await AgentFactory.ErrorCodeAsync(await client.GetAsync($"api/host/deployments/{unknown}/logs")));
        Assert.Equal("get-host-logs-path", await AgentFactory.ErrorCodeAsync(await client.GetAsync($"api/host/deployments/{unknown}/logs-path")));
    }

    [Fact]
    public async Task UpdateHistoryListsEachDeployedVersion()
    {
        var client = host.Client;
        var deployments = await host.DeploymentsAsync();
        var history = await client.GetFromJsonAsync<JsonElement[]>("api/host/update-history");
        // History holds one entry per deployment, in the same order, pairing each version with its
        // deployment id.
        Assert.Equal(deployments.Select(deployment => (deployment.Version, deployment.Id)),
            history.Select(entry => (entry.GetProperty("currentVersion").GetString(), entry.GetProperty("deploymentId").GetGuid())));
        // Entries must have been created within the last hour, that is, during this run.
        Assert.True(history.All(entry => entry.GetProperty("createdAt").GetDateTime() > DateTime.UtcNow.AddHours(-1)));

        var latest = await client.GetFromJsonAsync<JsonElement>("api/host/update-history/latest");
        Assert.Equal(deployments[0].Id, latest.GetProperty("deploymentId").GetGuid());
    }
}
