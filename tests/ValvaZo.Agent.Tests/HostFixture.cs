using System.Diagnostics;
using Microsoft.AspNetCore.Builder;
using Microsoft.Data.Sqlite;
using ValvaZo.Agent.Domain.Core;
using ValvaZo.Stubs.UpdateFeed;

namespace ValvaZo.Agent.Tests;

/// <summary>
/// The agent pointed at the update-feed stand-in, which serves releases of the Host stand-in laid
/// out by stubs/Host/release.sh; the Host listens on a free port of this machine. The agent starts
/// with no Host deployment, so its start-up search deploys and runs 1.0.0.
/// </summary>
public class HostFixture : IAsyncLifetime
{
    private static readonly Lazy<string> s_staged = new(Stage);
    private readonly string _feedReleases = Directory.CreateTempSubdirectory("agent-feed-").FullName;
    private WebApplication _feed;

    public AgentFactory Agent { get; private set; }
    public HttpClient Client { get; private set; }
    public int HostPort { get; } = AgentFactory.FreePort();

    public virtual async Task InitializeAsync()
    {
        using (var setup = new AgentFactory())
        {
            await setup.CreateClient().PutAsJsonAsync("api/agent/v1/applications/valrovo-core/settings",
                new Dictionary<string, string> { ["URLS"] = $"http://127.0.0.1:{HostPort}" });
        }

        ClearDeployments();
        Publish("1.0.0");
        _feed = UpdateFeedServer.Create(["--urls", "http://127.0.0.1:0", "--Releases", _feedReleases]);
        await _feed.StartAsync();

        Agent = new AgentFactory { Feed = _feed.Urls.Single() };
        Client = Agent.CreateClient();
        await HealthAsync("1.0.0");
    }

    public async Task DisposeAsync()
    {
        try
        {
            Agent?.Dispose();
            await _feed.StopAsync();
        }
        finally
        {
            ClearDeployments();
        }
    }

    /// <summary>
    /// Puts a release of the Host stand-in in the feed's folder.
    /// </summary>
    public void Publish(string version)
    {
        Directory.CreateDirectory(Path.Combine(_feedReleases, "1"));
        foreach (var file in new[] { "entrypoint", $"{version}.zip" })
        {
            File.Copy(Path.Combine(s_staged.Value, "1", file), Path.Combine(_feedReleases, "1", file), overwrite: true);
        }
    }

    /// <summary>
    /// Waits until the Host answers its health path with the given version.
    /// </summary>
    public async Task HealthAsync(string version)
    {
        using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(2) };
        var answer = "";
        for (var attempt = 0; attempt < 60 && answer != version; attempt++)
        {
            try { answer = await http.GetStringAsync($"http://127.0.0.1:{HostPort}/_/health/readiness"); }
            catch (HttpRequestException) { await Task.Delay(500); }
        }
        Assert.Equal(version, answer);
    }

    public async Task<bool> HostAnswersAsync()
    {
        using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(2) };
        try { return (await http.GetAsync($"http://127.0.0.1:{HostPort}/_/health/readiness")).IsSuccessStatusCode; }
        catch (HttpRequestException) { return false; }
    }

    public async Task<Deployment[]> DeploymentsAsync()
        => await Client.GetFromJsonAsync<Deployment[]>("api/host/deployments");

    public record Deployment(Guid Id, string Version, string WorkDirectory, string Entrypoint);

    private static void ClearDeployments()
    {
        using (var connection = new SqliteConnection($"Data Source={AgentInstance.GetPath("db", "ValvaZo.Agent.sqlite")};Pooling=False"))
        {
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "DELETE FROM AppDeployments; DELETE FROM UpdateManagerHistory;";
            command.ExecuteNonQuery();
        }
        if (Directory.Exists(AgentInstance.GetPath("deployments")))
        {
            Directory.Delete(AgentInstance.GetPath("deployments"), recursive: true);
        }
    }

    private static string Stage()
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "ValvaZo.Agent.slnx"))) root = Path.GetDirectoryName(root);
        var staged = Directory.CreateTempSubdirectory("agent-releases-").FullName;
        using var release = Process.Start("bash", [Path.Combine(root, "stubs", "Host", "release.sh"), staged, "1.0.0", "1.1.0", "1.2.0", "1.3.0"]);
        release.WaitForExit();
        Assert.Equal(0, release.ExitCode);
        return staged;
    }
}

/// <summary>
/// As <see cref="HostFixture"/>, then 1.1.0 is published and found by a search: two Host
/// deployments, the Host running the newest.
/// </summary>
public class UpdatedHostFixture : HostFixture
{
    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        Publish("1.1.0");
        await Client.PostAsync("api/update-manager/search", null);
        await HealthAsync("1.1.0");
    }
}
