using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Hosting;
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

    /// <summary>
    /// The agent reads its feed address from the environment while Program.Main builds it.
    /// </summary>
    protected override IHost CreateHost(IHostBuilder builder)
    {
        Environment.SetEnvironmentVariable("VALROVO_ENVIRONMENT", Feed);
        try
        {
            return base.CreateHost(builder);
        }
        finally
        {
            Environment.SetEnvironmentVariable("VALROVO_ENVIRONMENT", ClosedFeed);
        }
    }
}
