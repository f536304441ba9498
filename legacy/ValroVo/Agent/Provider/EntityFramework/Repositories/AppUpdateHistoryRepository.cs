/*
 * Adds and queries update history entries for an application, ordering by CreatedAt so the newest
 * entries come first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using ValroVo.Agent.Domain.Core.Common;
using ValroVo.Agent.Domain.Core.Common.Repositories;
using ValroVo.Agent.Domain.Core.Common.ValueObjects;
using ValvaZo.Agent.Provider.EntityFramework;

namespace ValroVo.Agent.Provider.EntityFramework.Repositories;

public class AppUpdateHistoryRepository(AbstractDbContext dbContext) : IAppUpdateHistoryRepository
{
    private readonly AbstractDbContext _dbContext = dbContext;
    
    /// <summary>
    /// Only stages the entry in the context; it reaches the database when the context is saved.
    /// </summary>
    public async Task AddAsync(AppUpdateHistory instance, CancellationToken cancellationToken)
    {
        await _dbContext.Set<AppUpdateHistory>().AddAsync(instance, cancellationToken);
    }

    /// <summary>
    /// Returns null when the application has no history.
    /// </summary>
    public async Task<AppUpdateHistory> GetLatestByApplicationAsync(ApplicationName applicationName, CancellationToken cancellationToken)
    {
        return await _dbContext.Set<AppUpdateHistory>()
            .Where(x => x.Application == applicationName)
            .OrderByDescending(x => x.CreatedAt)
            .FirstOrDefaultAsync(cancellationToken);
    }

    /// <summary>
    /// For example, with five entries and a limit of 3, the three most recent are returned; a limit
    /// of 0 yields an empty list.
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
