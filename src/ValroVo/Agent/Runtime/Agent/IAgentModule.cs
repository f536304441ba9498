namespace ValroVo.Agent.Runtime.Agent;

/// <summary>
/// Categoria de log do módulo do agente.
/// </summary>
public interface IAgentModule;
