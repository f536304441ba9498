/*
 * Reads and writes application settings through the injected context, always filtering by
 * application name. Lookups and SetAsync leave changes tracked for a later save, while RemoveAsync
 * saves at once.
 */
using System;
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

public class AppSettingsRepository(AbstractDbContext dbContext) : IAppSettingsRepository
{
    private AbstractDbContext DbContext { get; } = dbContext;
    private DbSet<AppSettings> DbSet => DbContext.Set<AppSettings>();

    public async Task<IEnumerable<AppSettings>> GetAllByApplication(ApplicationName applicationName, CancellationToken cancellationToken)
    {
        // AsNoTracking means changes made to these results are not picked up by a later
        // SaveChanges.
        return await DbSet.AsNoTracking()
            .Where(x => x.Application == applicationName).ToListAsync(cancellationToken);
    }

    public async Task<IEnumerable<AppSettings>> GetManyByNameAsync(IEnumerable<string> settings, ApplicationName applicationName,
        CancellationToken cancellationToken)
    {
        // The names are enumerated once into an array, so the Contains filter uses a fixed list;
        // unlike GetAllByApplication, the results are tracked.
        var toQuery = settings.ToArray();
        return await DbSet
            .Where(x => x.Application == applicationName)
            .Where(x => toQuery.Contains(x.Name))
            .ToListAsync(cancellationToken);
    }
    
    /// <summary>
    /// Returns null when no setting with that name exists for the application.
    /// </summary>
    public async Task<AppSettings> GetByNameAsync(string name, ApplicationName applicationName, CancellationToken cancellationToken)
    {
        return await DbSet
            .Where(x => x.Application == applicationName)
            .Where(x => x.Name == name)
            .FirstOrDefaultAsync(cancellationToken);
    }
    
    /// <summary>
    /// Performs an upsert: an existing row has its Value replaced in place, otherwise a new entity
    /// is added. Nothing is saved here, so the caller must call SaveChanges for the change to
    /// persist.
    /// </summary>
    public async Task<AppSettings> SetAsync(string name, object value, ApplicationName applicationName, CancellationToken cancellationToken)
    {
        var item = await DbSet
            .Where(x => x.Application == applicationName)
            .Where(x => x.Name == name)
            .FirstOrDefaultAsync(cancellationToken);

        if (item is null)
        {
            item = new AppSettings()
            {
                Name = name,
                Value = value,
                Application = applicationName
            };
            
            await DbContext.AddAsync(item, cancellationToken);
        }
        else
        {
            item.Value = value;
        }

        return item;
    }
    
    public async Task RemoveAsync(string[] names, ApplicationName applicationName, CancellationToken cancellationToken)
    {
        // A null array is treated as empty, so no rows match and nothing is removed.
        names ??= Array.Empty<string>();
        var toRemove = await DbSet
            .Where(x => x.Application == applicationName)
            .Where(x => names.Contains(x.Name))
            .ToListAsync(cancellationToken);
        
        DbContext.RemoveRange(toRemove);
        // Saving here also commits any other pending changes already tracked by the same context,
        // such as earlier SetAsync calls.
        await DbContext.SaveChangesAsync(cancellationToken);
    }
}
