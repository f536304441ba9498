/*
 * Stores update-history entries for each application and reads them back newest first by
 * CreatedAt. AddAsync only stages the entry on the shared context, so the caller must save the
 * context for the entry to be written. Both read methods run tracked queries, so the returned
 * entities are attached to the context.
 */
using Microsoft.EntityFrameworkCore;
using ValroVo.Agent.Domain.Core.Common;
using ValroVo.Agent.Domain.Core.Common.Repositories;
using ValroVo.Agent.Domain.Core.Common.ValueObjects;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ValroVo.Agent.Provider.EntityFramework.Repositories
{
    public class AppUpdateHistoryRepository : IAppUpdateHistoryRepository
    {
        private AbstractDbContext _dbContext;

        public AppUpdateHistoryRepository(AbstractDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task AddAsync(AppUpdateHistory instance, CancellationToken cancellationToken)
        {
            await _dbContext.Set<AppUpdateHistory>().AddAsync(instance, cancellationToken);
        }

        /// <summary>
        /// Returns the single newest entry for the application, or null when it has no history.
        /// </summary>
        public async Task<AppUpdateHistory> GetLatestByApplicationAsync(ApplicationName applicationName, CancellationToken cancellationToken)
        {
            return await _dbContext.Set<AppUpdateHistory>()
                .Where(x => x.Application == applicationName)
                .OrderByDescending(x => x.CreatedAt)
                .FirstOrDefaultAsync(cancellationToken);
        }

        /// <summary>
        /// Sorting happens before Take, so the newest rows are kept. For example, limit 3 against
        /// five rows returns the three most recent, newest first.
        /// </summary>
        public async Task<IEnumerable<AppUpdateHistory>> GetTopByApplicationAsync(int limit, ApplicationName applicationName, CancellationToken cancellationToken)
        {
            return await _dbContext.Set<AppUpdateHistory>()
                .Where(x => x.Application == applicationName)
                .OrderByDescending(x => x.CreatedAt)
                .Take(limit)
                .ToListAsync(cancellationToken);
        }
    }
}
