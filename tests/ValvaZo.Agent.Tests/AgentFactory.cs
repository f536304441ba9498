using Microsoft.AspNetCore.Mvc.Testing;
using ValroVo.Agent.Runtime.Agent.Common.Services;

// The agent keeps one database beside its binaries: tests take turns with it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValvaZo.Agent.Tests;

/// <summary>
/// The agent as Program.Main builds it, served in memory; its update feed points at a closed port
/// on this machine.
/// </summary>
public class AgentFactory : WebApplicationFactory<UpdateSearcher>
{
    public const string ClosedFeed = "http://127.0.0.1:9";

    static AgentFactory() => Environment.SetEnvironmentVariable("VALROVO_ENVIRONMENT", ClosedFeed);
}
