/*
 * Reads and writes per-application settings through the shared context. Settings whose names are
 * in ConnectionStrings are encrypted before they are stored and decrypted as they are read. The
 * read methods query without tracking, so decrypting their results never marks a row as changed.
 * SetAsync only stages an insert or an update and leaves saving to a later SaveChanges on the same
 * context. RemoveAsync saves at once, which also commits anything else pending on that context.
 */
using Microsoft.EntityFrameworkCore;
using ValroVo.Agent.Domain.Core.Common;
using ValroVo.Agent.Domain.Core.Common.Helpers;
using ValroVo.Agent.Domain.Core.Common.Repositories;
using ValroVo.Agent.Domain.Core.Common.ValueObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ValroVo.Agent.Provider.EntityFramework.Repositories
{
    public class AppSettingsRepository : IAppSettingsRepository
    {
        public AppSettingsRepository(AbstractDbContext dbContext)
        {
            DbContext = dbContext;
        }

        private AbstractDbContext DbContext { get; }
        private DbSet<AppSettings> DbSet => DbContext.Set<AppSettings>();
        /// <summary>
        /// Setting names whose values get encrypted. Array Contains compares exactly, so a name
        /// that differs only in case is stored in plain text.
        /// </summary>
        private static string[] ConnectionStrings = new string[] {
            "ConnectionStrings__SqlServer",
            "ConnectionStrings__PostgreSQL",
            "ConnectionStrings__Oracle",
            "ConnectionStrings__Sqlite"
        };

        public async Task<IEnumerable<AppSettings>> GetAllByApplication(ApplicationName applicationName, CancellationToken cancellationToken)
        {
            // The decrypting method call sits in the final Select, so EF Core runs it on the
            // client after the rows load.
            return await DbSet.AsNoTracking()
                .Where(x => x.Application == applicationName)
                .Select(appSetting => DecryptConnectionString(appSetting))
                .ToListAsync(cancellationToken);
        }

        /// <summary>
        /// Rows are read with AsNoTracking, so a later SaveChanges cannot write the decrypted value
        /// back over the encrypted one.
        /// </summary>
        public async Task<IEnumerable<AppSettings>> GetManyByNameAsync(IEnumerable<string> settings, ApplicationName applicationName, CancellationToken cancellationToken)
        {
            // Copied to an array so the query captures a fixed list of names and EF Core can
            // translate Contains into an IN list.
            var toQuery = settings.ToArray();
            return await DbSet.AsNoTracking().Where(x => x.Application == applicationName)
                .Where(x => toQuery.Contains(x.Name))
                .Select(appSetting => DecryptConnectionString(appSetting))
                .ToListAsync(cancellationToken);
        }

        public async Task<AppSettings> GetByNameAsync(string name, ApplicationName applicationName, CancellationToken cancellationToken)
        {
            // FirstOrDefaultAsync returns null when nothing matches, and DecryptConnectionString
            // passes that null straight through.
            return DecryptConnectionString(await DbSet.AsNoTracking().Where(x => x.Application == applicationName)
                .Where(x => x.Name == name).FirstOrDefaultAsync(cancellationToken));
        }

        public async Task<AppSettings> SetAsync(string name, object value, ApplicationName applicationName, CancellationToken cancellationToken)
        {
            // The IsEncrypted check stops a value that is already encrypted from being encrypted a
            // second time.
            if (ConnectionStrings.Contains(name) && !StringCryptographyHelper.IsEncrypted(value.ToString()))
            {
                value = StringCryptographyHelper.Encrypt(value.ToString());
            }


            // This query is tracked, unlike the reads, so changing item.Value below is picked up
            // by the change tracker.
            var item = await DbSet.Where(x => x.Application == applicationName)
                                        .Where(x => x.Name == name).FirstOrDefaultAsync(cancellationToken);

            if (item is null)
            {
                // No row exists for this name and application, so a new one is staged for insert.
                item = new()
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

            // For connection-string names, the returned entity holds the encrypted value, not the
            // plain one passed in.
            return item;
        }

        public async Task RemoveAsync(string[] names, ApplicationName applicationName, CancellationToken cancellationToken)
        {
            // With a null array nothing is matched or removed, but SaveChangesAsync below still
            // runs.
            names = names ?? Array.Empty<string>();

            var toRemove = await DbSet.Where(x => x.Application == applicationName)
                .Where(x => names.Contains(x.Name))
                .ToListAsync(cancellationToken);

            DbContext.RemoveRange(toRemove);
            // Commits the removals together with any other changes pending on this context.
            await DbContext.SaveChangesAsync(cancellationToken);
        }

        private static AppSettings DecryptConnectionString(AppSettings appSettings)
        {
            // The null check covers a missed GetByNameAsync lookup. Values that are not recognized
            // as encrypted are returned unchanged.
            if (appSettings is not null
                && ConnectionStrings.Contains(appSettings.Name)
                && StringCryptographyHelper.IsEncrypted(appSettings.Value.ToString()))
            {
                appSettings.Value = StringCryptographyHelper.Decrypt(appSettings.Value.ToString());
            }

            return appSettings;
        }
    }
}
