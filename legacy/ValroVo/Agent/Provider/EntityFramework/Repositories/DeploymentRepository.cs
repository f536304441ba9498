/*
 * Stores and queries AppDeployment records through the shared context; AddAsync and DeleteAsync
 * only stage changes, which persist when the context is saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using ValroVo.Agent.Domain.Core.Common;
using ValroVo.Agent.Domain.Core.Common.Repositories;
using ValroVo.Agent.Domain.Core.Common.ValueObjects;
using ValvaZo.Agent.Provider.EntityFramework;

namespace ValroVo.Agent.Provider.EntityFramework.Repositories;

public class DeploymentRepository(AbstractDbContext dbContext) : IDeploymentRepository
{
    private readonly AbstractDbContext _dbContext = dbContext;

    public async Task AddAsync(AppDeployment instance, CancellationToken cancellationToken )
    {
        await _dbContext.AddAsync(instance, cancellationToken);
    }

    /// <summary>
    /// Remove only marks the entity as deleted, synchronously, so a completed task is returned
    /// without awaiting anything.
    /// </summary>
    public Task DeleteAsync(AppDeployment instance, CancellationToken cancellationToken)
    {
        _dbContext.Remove(instance);
        return Task.CompletedTask;
    }

    /// <summary>
    /// FindAsync first checks entities already tracked by the context, querying the database only
    /// when none matches, and yields null if the id is absent.
    /// </summary>
    public async Task<AppDeployment> GetByIdAsync(Guid id, CancellationToken cancellationToken)
    {
        return await _dbContext.Set<AppDeployment>()
           .FindAsync(new object[]{ id }, cancellationToken);
    }

    /// <summary>
    /// The query task is returned directly rather than awaited; the result is null when the
    /// application has no deployments.
    /// </summary>
    public Task<AppDeployment> GetLatestByApplicationAsync(ApplicationName applicationName, CancellationToken cancellationToken)
    {
        return _dbContext.Set<AppDeployment>()
            .Where(x => x.Application == applicationName)
            .OrderByDescending(x => x.CreatedAt)
            .FirstOrDefaultAsync(cancellationToken);
    }

    /// <summary>
    /// The predicate is an expression, so it is translated into the database query; results are
    /// tracked and ordered newest first.
    /// </summary>
    public async Task<IEnumerable<AppDeployment>> GetAllAsync(Expression<Func<AppDeployment,bool>> predicate, CancellationToken cancellationToken)
    {
        return await _dbContext.Set<AppDeployment>()
            .Where(predicate)
            .OrderByDescending(x => x.CreatedAt)
            .ToListAsync(cancellationToken);
    }
}
