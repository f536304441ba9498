/*
 * Reads and stages per-application settings through AbstractDbContext. No method saves: AddAsync,
 * SetAsync and RemoveAsync only change what the context tracks, and a caller must commit through
 * the same context instance. Lookups filter by application and name, which matches the composite
 * key.
 */
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ValvaZo.Agent.Domain.Core.Common;
using ValvaZo.Agent.Domain.Core.Common.Repositories;
using ValvaZo.Agent.Domain.Core.Common.ValueObjects;

namespace ValvaZo.Agent.Provider.EntityFramework.Repositories
{
    public class AppSettingsRepository : IAppSettingsRepository
    {
        private readonly AbstractDbContext _dbContext;

        public AppSettingsRepository(AbstractDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task AddAsync(AppSettings instance, CancellationToken cancellationToken)
        {
            await _dbContext.AddAsync(instance, cancellationToken);
        }

        public async Task<IEnumerable<AppSettings>> GetAllAsync(CancellationToken cancellationToken)
        {
            return await _dbContext.Set<AppSettings>().ToListAsync(cancellationToken);
        }

        public async Task<IEnumerable<AppSettings>> GetAllByApplication(ApplicationName applicationName, CancellationToken cancellationToken)
        {
            // AsNoTracking returns detached entities, so edits to these results are not persisted,
            // unlike results from the other queries here.
            return await _dbContext.Set<AppSettings>().AsNoTracking()
                .Where(x => x.Application == applicationName)
                .ToListAsync(cancellationToken);
        }

        public async Task<IEnumerable<AppSettings>> GetManyByNameAsync(IEnumerable<string> settings, ApplicationName applicationName, CancellationToken cancellationToken)
        {
            // Copied to an array so EF can translate Contains into an IN list. An empty input
            // matches no rows.
            var toQuery = settings.ToArray();
            return await _dbContext.Set<AppSettings>()
                .Where(x => x.Application == applicationName)
                .Where(x => toQuery.Contains(x.Name))
                .ToListAsync(cancellationToken);
        }

        public async Task<AppSettings> GetByNameAsync(string name, ApplicationName applicationName, CancellationToken cancellationToken)
        {
            // Returns null when no setting has this name for the application.
            return await _dbContext.Set<AppSettings>()
                .Where(x => x.Application == applicationName)
                .Where(x => x.Name == name)
                .FirstOrDefaultAsync(cancellationToken);
        }

        /// <summary>
        /// Upsert. It loads the tracked row for this name and application. If the row exists, only
        /// its Value is replaced and change tracking marks it modified. Otherwise a new entity is
        /// staged for insert. Either way, nothing is written until the context is saved.
        /// </summary>
        public async Task<AppSettings> SetAsync(string name, object value, ApplicationName applicationName, CancellationToken cancellationToken)
        {
            var item = await _dbContext.Set<AppSettings>()
                .Where(x => x.Application == applicationName)
                .Where(x => x.Name == name)
                .FirstOrDefaultAsync(cancellationToken);

            if (item == null)
            {
                item = new AppSettings() {
                    Name = name,
                    Value = value,
                    Application = applicationName
                };

                await AddAsync(item, cancellationToken);

                return item;
            }

            item.Value = value;

            return item;
        }

        public async Task RemoveAsync(string[] names, ApplicationName applicationName, CancellationToken cancellationToken)
        {
            // A null names array removes nothing.
            foreach (var name in names ?? Enumerable.Empty<string>())
            {
                // Key values follow the configured key order, Name then Application. Names with no
                // row are skipped.
                var item = await _dbContext.FindAsync<AppSettings>(new object[] { name, applicationName }, cancellationToken);
                if (item != null)
                    _dbContext.Remove(item);
            }
        }
    }
}
