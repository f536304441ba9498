namespace ValvaZo.Agent.Domain.Core.Agent;

/// <summary>
/// Plataforma em que o agente é executado; o valor é enviado ao feed de atualizações.
/// </summary>
public enum EAgentPlatform
{
    UnDefined = 0,
    Windows = 1,
    Linux = 2,
    Mac = 3
}
