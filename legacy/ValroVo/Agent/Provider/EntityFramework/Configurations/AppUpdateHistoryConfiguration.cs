/*
 * Maps AppUpdateHistory to a table named UpdateManagerHistory rather than one named after the
 * class, and names the Id, DeploymentId, Application, CurrentVersion and CreatedAt columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using ValroVo.Agent.Domain.Core.Common;

namespace ValroVo.Agent.Provider.EntityFramework.Configurations;

public class AppUpdateHistoryConfiguration : IEntityTypeConfiguration<AppUpdateHistory>
{
    public void Configure(EntityTypeBuilder<AppUpdateHistory> builder)
    {
        builder.ToTable("UpdateManagerHistory");
        
        // Id alone is the key, so the same DeploymentId and Application can appear in many history
        // rows.
        builder.HasKey(x => x.Id);
        builder.Property(x => x.Id).HasColumnName("Id");
        builder.Property(x => x.DeploymentId).HasColumnName("DeploymentId");
        builder.Property(x => x.Application).HasColumnName("Application");
        builder.Property(x => x.CurrentVersion).HasColumnName("CurrentVersion");
        builder.Property(x => x.CreatedAt).HasColumnName("CreatedAt");
        
    }
}
