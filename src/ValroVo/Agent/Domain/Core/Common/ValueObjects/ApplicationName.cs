namespace ValroVo.Agent.Domain.Core.Common.ValueObjects;

/// <summary>
/// Stored as a byte; values are persisted, so existing numbers must not be renumbered.
/// </summary>
public enum ApplicationName : byte
{
	ValroVo = 1,
	ValroVoAgent = 2,

	/// <summary>
	/// The Host program: another name for <see cref="ValroVo"/>.
	/// </summary>
	Host = ValroVo
}
