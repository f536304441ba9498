/*
 * Maps AppDeployment rows to the "AppDeployments" table with Id as the primary key. Each listed
 * property goes to a column named after the property via nameof, so renaming a property also
 * renames its column. DeploymentRepository reads and writes these rows through the shared context.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using ValroVo.Agent.Domain.Core.Common;
using System;

namespace ValroVo.Agent.Provider.EntityFramework.Configurations
{
    public class AppDeploymentConfiguration : IEntityTypeConfiguration<AppDeployment>
    {
        public void Configure(EntityTypeBuilder<AppDeployment> builder)
        {
            builder.ToTable("AppDeployments");

            // Single-column key; DeploymentRepository.GetByIdAsync passes exactly one value to
            // FindAsync to match it.
            builder.HasKey(x => x.Id);

            builder.Property(x => x.Application)
                   .HasColumnName(nameof(AppDeployment.Application));

            builder.Property(x => x.Id)
                   .HasColumnName(nameof(AppDeployment.Id));

            builder.Property(x => x.Version)
                   .HasColumnName(nameof(AppDeployment.Version));

            builder.Property(x => x.WorkDirectory)
                   .HasColumnName(nameof(AppDeployment.WorkDirectory));

            builder.Property(x => x.Entrypoint)
                   .HasColumnName(nameof(AppDeployment.Entrypoint));
        }
    }
}
