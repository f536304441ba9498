/*
 * Stages and queries AppDeployment entities through AbstractDbContext. AddAsync and DeleteAsync
 * only change what the context tracks and leave saving to the caller. The list and latest queries
 * order by CreatedAt descending, so the newest deployment comes first.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using ValvaZo.Agent.Domain.Core.Common;
using ValvaZo.Agent.Domain.Core.Common.Repositories;
using ValvaZo.Agent.Domain.Core.Common.ValueObjects;

namespace ValvaZo.Agent.Provider.EntityFramework.Repositories
{
    public class DeploymentRepository : IDeploymentRepository
    {
        private readonly AbstractDbContext _dbContext;
        public DeploymentRepository(AbstractDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task AddAsync(AppDeployment instance, CancellationToken cancellationToken)
        {
            await _dbContext.AddAsync(instance, cancellationToken);
        }

        public Task DeleteAsync(AppDeployment instance, CancellationToken cancellationToken)
        {
            // Remove only marks the entity for deletion and does no I/O, so a completed task is
            // returned.
            _dbContext.Remove(instance);
            return Task.CompletedTask;
        }

        public async Task<AppDeployment> GetByIdAsync(Guid id, CancellationToken cancellationToken)
        {
            // FindAsync first checks entities the context already tracks, then queries by key.
            var result = await _dbContext.Set<AppDeployment>().FindAsync(new object[] { id }, cancellationToken);
            // If the key lookup gives null, every deployment row is loaded into memory and
            // searched by Id in code. With no match the result stays null.
            if (result == null)
                result = (await _dbContext.Set<AppDeployment>().ToListAsync(cancellationToken)).FirstOrDefault(x => x.Id == id);
            
            return result;
        }

        /// <summary>
        /// The query task is returned directly without awaiting. It yields null when the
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
        /// EF translates the predicate expression to SQL, so it may only use translatable members.
        /// No matches give an empty list.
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
