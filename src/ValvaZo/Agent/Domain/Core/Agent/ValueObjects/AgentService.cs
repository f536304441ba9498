/*
 * Fixed service name and assembly file name that identify the agent.
 */
namespace ValvaZo.Agent.Domain.Core.Agent.ValueObjects;

public static class AgentService
{
    #region PublicProperties

    public static string Name { get; } = "ValvaZo.Agent";

    public static string Assembly { get; } = "ValvaZo.Agent.dll";

    #endregion PublicProperties
}
