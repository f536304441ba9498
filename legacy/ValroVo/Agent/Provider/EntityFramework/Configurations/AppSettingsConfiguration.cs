/*
 * Maps AppSettings to the AppSettings table with a composite key of Name and Application, and
 * stores the untyped Value as JSON text through a Newtonsoft conversion on each write and read.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Newtonsoft.Json;
using ValroVo.Agent.Domain.Core.Common;

namespace ValroVo.Agent.Provider.EntityFramework.Configurations;

public class AppSettingsConfiguration : IEntityTypeConfiguration<AppSettings>
{
    private static readonly JsonSerializerSettings JsonSettings = new()
    {
        TypeNameHandling = TypeNameHandling.None,
        NullValueHandling = NullValueHandling.Ignore,
    };
    
    public void Configure(EntityTypeBuilder<AppSettings> builder)
    {
        builder.ToTable("AppSettings");
        
        // The composite key allows at most one row for each setting name within an application,
        // which AppSettingsRepository.SetAsync relies on when it updates the first match.
        builder.HasKey(x => new { x.Name, x.Application });
        builder.Property(x => x.Name).HasColumnName("Name");
        builder.Property(x => x.Application).HasColumnName("Application");
        // With TypeNameHandling.None no type information is written, so values do not come back as
        // their original type: 5 is stored as "5" and read back as a long, while an object comes
        // back as a JSON token.
        builder.Property(x => x.Value).HasConversion(
            to => JsonConvert.SerializeObject(to, JsonSettings),
            from => JsonConvert.DeserializeObject(from, JsonSettings));
    }
}
