/*
 * Per-provider contract, keyed by DatabaseProvider, that tests a connection string and returns the
 * outcome.
 */
using ValroVo.Agent.Domain.Core.HostSettings.ValueObjects;

namespace ValroVo.Agent.Domain.Core.HostSettings.Services;

public interface IDatabaseProviderConnectionTester
{
	string DatabaseProvider { get; }
	
	DatabaseProviderTestConnectionInfo TestConnection(string connectionString);
}
