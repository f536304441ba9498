/*
 * Maps the AppDeployment entity to the AppDeployments table, giving Id, Application, Version,
 * WorkDirectory and Entrypoint explicit column names.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using ValroVo.Agent.Domain.Core.Common;

namespace ValroVo.Agent.Provider.EntityFramework.Configurations;

public class AppDeploymentConfiguration : IEntityTypeConfiguration<AppDeployment>
{
    public void Configure(EntityTypeBuilder<AppDeployment> builder)
    {
        builder.ToTable("AppDeployments");

        // Id is the sole primary key, so DeploymentRepository.GetByIdAsync can look deployments up
        // by this one value.
        builder.HasKey(x => x.Id);
        builder.Property(x => x.Application).HasColumnName("Application");
        builder.Property(x => x.Id).HasColumnName("Id");
        builder.Property(x => x.Version).HasColumnName("Version");
        builder.Property(x => x.WorkDirectory).HasColumnName("WorkDirectory");
        builder.Property(x => x.Entrypoint).HasColumnName("Entrypoint");
    }
}
