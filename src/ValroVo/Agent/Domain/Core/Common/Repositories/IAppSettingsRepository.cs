/*
 * Reads, writes and removes named settings scoped per application. Name-based lookups default to
 * Host, which is the same enum value as ValroVo, so callers that omit the application query the
 * host's settings. SetAsync takes an untyped value.
 */
using ValroVo.Agent.Domain.Core.Common.ValueObjects;

namespace ValroVo.Agent.Domain.Core.Common.Repositories;

public interface IAppSettingsRepository
{
	Task<IEnumerable<AppSettings>> GetAllByApplication(ApplicationName applicationName, CancellationToken cancellationToken);
	
	Task<IEnumerable<AppSettings>> GetManyByNameAsync(IEnumerable<string> settings, ApplicationName applicationName = ApplicationName.Host, CancellationToken cancellationToken = default);
	
	Task<AppSettings?> GetByNameAsync(string name, ApplicationName applicationName = ApplicationName.Host, CancellationToken cancellationToken = default);
	
	Task<AppSettings> SetAsync(string key, object value, ApplicationName applicationName, CancellationToken cancellationToken);

	Task RemoveAsync(string[] names, ApplicationName applicationName, CancellationToken cancellationToken);
}
