/*
 * Runs one ordered update scenario against a shared HostFixture. Each Publish adds a newer version
 * to the feed, a search deploys and starts it, and a forced update deploys without restarting.
 * Every step depends on the state the previous one left.
 */
using System.Net;
using ValvaZo.Agent.Domain.Core;

namespace ValvaZo.Agent.Tests;

/// <summary>
/// J5: searching the feed, deploying and running the Host's updates.
/// </summary>
public class UpdateTests(HostFixture host) : IClassFixture<HostFixture>
{
    [Fact]
    public async Task SearchDeploysRunsAndReplacesTheHost()
    {
        var client = host.Client;
        var first = Assert.Single(await host.DeploymentsAsync());
        Assert.Equal("1.0.0", first.Version);
        Assert.True(File.Exists(Path.Combine(first.WorkDirectory, first.Entrypoint)));
        // With no newer version published, search answers 204 and returns no deployment id.
        Assert.Equal(HttpStatusCode.NoContent, (await client.PostAsync("api/update-manager/search", null)).StatusCode);

        host.Publish("1.1.0");
        var search = await client.PostAsync("api/update-manager/search", null);
        Assert.Equal(HttpStatusCode.OK, search.StatusCode);
        var id = await search.Content.ReadFromJsonAsync<Guid>();
        Assert.True(File.Exists(AgentInstance.GetPath("deployments", id.ToString(), "ValroVo.Host.dll")));
        await host.HealthAsync("1.1.0");

        host.Publish("1.2.0");
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("api/update-manager/search", null)).StatusCode);
        await host.HealthAsync("1.2.0");

        host.Publish("1.3.0");
        var forced = await client.PostAsJsonAsync("api/host/manager/force-update", new { restartWithNewVersion = false });
        Assert.Equal(HttpStatusCode.Accepted, forced.StatusCode);
        // restartWithNewVersion false deploys 1.3.0 but keeps 1.2.0 running; afterwards three
        // deployments remain, newest first, asking for 1.3.0's logs fails with get-host-logs, and
        // 1.0.0's work directory is gone.
        await host.HealthAsync("1.2.0");

        var kept = await host.DeploymentsAsync();
        Assert.Equal(["1.3.0", "1.2.0", "1.1.0"], kept.Select(deployment => deployment.Version));
        Assert.Equal("get-host-logs", await AgentFactory.ErrorCodeAsync(await client.GetAsync($"api/host/deployments/{kept[0].Id}/logs")));
        Assert.False(Directory.Exists(first.WorkDirectory));
    }
}
