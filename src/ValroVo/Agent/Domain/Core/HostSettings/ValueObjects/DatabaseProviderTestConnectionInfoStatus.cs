/*
 * Outcome levels of a connection test, from Fail (1) to Success (3).
 */
namespace ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;

public enum DatabaseProviderTestConnectionInfoStatus
{
	Fail = 1,
	
	Warning = 2,
	
	Success = 3
}
