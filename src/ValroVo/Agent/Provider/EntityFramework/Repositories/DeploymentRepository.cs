/*
 * Stores and queries application deployments through the shared context. AddAsync and DeleteAsync
 * only stage changes, so nothing reaches the database until the caller saves the context.
 * GetByIdAsync uses FindAsync, which returns an entity already tracked by the context before it
 * queries the database. The application and predicate queries both order by CreatedAt descending,
 * so the newest deployment comes first.
 */
using Microsoft.EntityFrameworkCore;
using ValroVo.Agent.Domain.Core.Common;
using ValroVo.Agent.Domain.Core.Common.Repositories;
using ValroVo.Agent.Domain.Core.Common.ValueObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace ValroVo.Agent.Provider.EntityFramework.Repositories
{
    public class DeploymentRepository : IDeploymentRepository
    {
        private AbstractDbContext _dbContext;

        public DeploymentRepository(AbstractDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task AddAsync(AppDeployment instance, CancellationToken cancellationToken)
        {
            await _dbContext.AddAsync(instance, cancellationToken);
        }

        /// <summary>
        /// Remove only marks the entity as deleted and does no I/O, so a completed task is
        /// returned.
        /// </summary>
        public Task DeleteAsync(AppDeployment instance, CancellationToken cancellationToken)
        {
            _dbContext.Remove(instance);

            return Task.CompletedTask;
        }

        public async Task<AppDeployment> GetByIdAsync(Guid id, CancellationToken cancellationToken)
        {
            // The key values go in an array in key order; the deployment key has the single Id
            // column. A missing id yields null.
            return await _dbContext.Set<AppDeployment>().FindAsync(new object[] { id }, cancellationToken);
        }

        /// <summary>
        /// Returns the query's task directly instead of awaiting it. The result is null when the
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
        /// Takes an expression rather than a delegate so EF Core can translate the filter into SQL
        /// instead of filtering in memory.
        /// </summary>
        public async Task<IEnumerable<AppDeployment>> GetAllAsync(Expression<Func<AppDeployment, bool>> predicate, CancellationToken cancellationToken)
        {
            return await _dbContext.Set<AppDeployment>()
                .Where(predicate)
                .OrderByDescending(x => x.CreatedAt)
                .ToListAsync(cancellationToken);
        }
    }
}
