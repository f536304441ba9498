/*
 * Maps the AppDeployment entity to the AppDeployments table for Entity Framework Core. The table
 * is keyed on Id, and each listed property is stored in a column named after the property through
 * nameof.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System;
using ValvaZo.Agent.Domain.Core.Common;

namespace ValvaZo.Agent.Provider.EntityFramework.Configurations
{
    public class AppDeploymentConfiguration : IEntityTypeConfiguration<AppDeployment>
    {
        public void Configure(EntityTypeBuilder<AppDeployment> builder)
        {
            builder.ToTable("AppDeployments");
            builder.HasKey(x => x.Id);

            // With nameof, renaming a property also renames its column, so the database then needs
            // a matching migration.
            builder.Property(x => x.Application).HasColumnName(nameof(AppDeployment.Application));
            builder.Property(x => x.Id).HasColumnName(nameof(AppDeployment.Id));
            builder.Property(x => x.Version).HasColumnName(nameof(AppDeployment.Version));
            builder.Property(x => x.WorkDirectory).HasColumnName(nameof(AppDeployment.WorkDirectory));
            builder.Property(x => x.Entrypoint).HasColumnName(nameof(AppDeployment.Entrypoint));
        }
    }
}
