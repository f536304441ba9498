/*
 * Maps AppUpdateHistory entries to the "UpdateManagerHistory" table, which does not share the
 * entity's name, with Id as the primary key. Each listed property goes to a column named after it.
 * AppUpdateHistoryRepository orders by CreatedAt to pick the newest entries.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using ValroVo.Agent.Domain.Core.Common;

namespace ValroVo.Agent.Provider.EntityFramework.Configurations
{
    public class AppUpdateHistoryConfiguration : IEntityTypeConfiguration<AppUpdateHistory>
    {
        public void Configure(EntityTypeBuilder<AppUpdateHistory> builder)
        {
            builder.ToTable("UpdateManagerHistory");

            // Id is the only key, so one application can have many history rows.
            builder.HasKey(x => x.Id);

            builder.Property(x => x.Id)
                   .HasColumnName(nameof(AppUpdateHistory.Id));

            builder.Property(x => x.DeploymentId)
                   .HasColumnName(nameof(AppUpdateHistory.DeploymentId));

            builder.Property(x => x.Application)
                   .HasColumnName(nameof(AppUpdateHistory.Application));

            builder.Property(x => x.CurrentVersion)
                   .HasColumnName(nameof(AppUpdateHistory.CurrentVersion));

            builder.Property(x => x.CreatedAt)
                   .HasColumnName(nameof(AppUpdateHistory.CreatedAt));
        }
    }
}
