namespace ValroVo.Agent.Domain.Core.Agent.ValueObjects;

public record AgentConfigurationKeys
{
	/// <summary>
	/// Setting name under which the public ValroVo address is stored.
	/// </summary>
	public const string PublicValroVoUri = "PublicValroVoUri";
}
