/*
 * Stores update history entries per application and reads back either the latest entry or the top
 * entries up to a limit.
 */
using ValroVo.Agent.Domain.Core.Common.ValueObjects;

namespace ValroVo.Agent.Domain.Core.Common.Repositories;

public interface IAppUpdateHistoryRepository
{
	Task AddAsync(AppUpdateHistory instance, CancellationToken cancellationToken);

	Task<AppUpdateHistory?> GetLatestByApplicationAsync(ApplicationName applicationName, CancellationToken cancellationToken);
	
	Task<IEnumerable<AppUpdateHistory>> GetTopByApplicationAsync(int limit, ApplicationName application, CancellationToken cancellationToken);
}
