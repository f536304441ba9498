/*
 * Maps AppUpdateHistory to the UpdateManagerHistory table, keyed on Id, with each property stored
 * in a column named after itself.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using ValvaZo.Agent.Domain.Core.Common;

namespace ValvaZo.Agent.Provider.EntityFramework.Configurations
{
    public class AppUpdateHistoryConfiguration : IEntityTypeConfiguration<AppUpdateHistory>
    {
        public void Configure(EntityTypeBuilder<AppUpdateHistory> builder)
        {
            builder.ToTable("UpdateManagerHistory");
            builder.HasKey(x => x.Id);

            builder.Property(x => x.Id).HasColumnName(nameof(AppUpdateHistory.Id));
            builder.Property(x => x.DeploymentId).HasColumnName(nameof(AppUpdateHistory.DeploymentId));
            builder.Property(x => x.Application).HasColumnName(nameof(AppUpdateHistory.Application));
            builder.Property(x => x.CurrentVersion).HasColumnName(nameof(AppUpdateHistory.CurrentVersion));
            // The history repository orders by this column to find the newest entries for an
            // application.
            builder.Property(x => x.CreatedAt).HasColumnName(nameof(AppUpdateHistory.CreatedAt));
        }
    }
}
