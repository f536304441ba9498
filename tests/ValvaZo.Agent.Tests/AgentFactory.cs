using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using ValroVo.Agent.Domain.Core.Host.Services;
using ValroVo.Agent.Runtime.Agent.Common.Services;

// The agent keeps one database beside its binaries: tests take turns with it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValvaZo.Agent.Tests;

/// <summary>
/// The agent as Program.Main builds it, served in memory; its update feed is <see cref="Feed"/>, by
/// default a closed port on this machine.
/// </summary>
public class AgentFactory : WebApplicationFactory<UpdateSearcher>
{
    public const string ClosedFeed = "http://127.0.0.1:9";

    public string Feed { get; init; } = ClosedFeed;

    private IHost _host;

    /// <summary>
    /// The agent reads its feed address from the environment while Program.Main builds it.
    /// </summary>
    protected override IHost CreateHost(IHostBuilder builder)
    {
        Environment.SetEnvironmentVariable("VALROVO_ENVIRONMENT", Feed);
        try
        {
            return _host = base.CreateHost(builder);
        }
        finally
        {
            Environment.SetEnvironmentVariable("VALROVO_ENVIRONMENT", ClosedFeed);
        }
    }

    /// <summary>
    /// Stops the Host that the agent runs before the agent stops: otherwise the factory's stop and
    /// Program.Main's own stop it twice at once.
    /// </summary>
    public override async ValueTask DisposeAsync()
    {
        if (_host is not null)
        {
            await _host.Services.GetRequiredService<IHostManager>().StopAsync(CancellationToken.None);
            _host = null;
        }
        await base.DisposeAsync();
    }

    /// <summary>
    /// A port of 127.0.0.1 that nothing listens on, free for a server of the test.
    /// </summary>
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// The code of the agent's 400 answer.
    /// </summary>
    public static async Task<string> ErrorCodeAsync(HttpResponseMessage response)
    {
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        return (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("code").GetString();
    }
}
