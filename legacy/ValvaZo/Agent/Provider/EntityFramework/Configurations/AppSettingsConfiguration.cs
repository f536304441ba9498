/*
 * Maps AppSettings to the AppSettings table with a composite key of Name and Application. The
 * untyped Value is stored as JSON text through a value converter that uses one shared set of
 * serializer settings.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Newtonsoft.Json;
using System.Linq;
using ValvaZo.Agent.Domain.Core.Common;

namespace ValvaZo.Agent.Provider.EntityFramework.Configurations
{
    public class AppSettingsConfiguration : IEntityTypeConfiguration<AppSettings>
    {
        /// <summary>
        /// Null members are left out of the JSON and no type names are written, so reading back
        /// yields generic JSON values rather than the original CLR types.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            TypeNameHandling = TypeNameHandling.None
        };

        public void Configure(EntityTypeBuilder<AppSettings> builder)
        {
            builder.ToTable("AppSettings");
            // One row per setting name per application. FindAsync callers must pass key values in
            // this order: Name, then Application.
            builder.HasKey(x => new { x.Name, x.Application });

            builder.Property(x => x.Name)
                .HasColumnName(nameof(AppSettings.Name));

            builder.Property(x => x.Application)
                .HasColumnName(nameof(AppSettings.Application));

            // Serialized on write and parsed on read. For example, a stored int 5 comes back as a
            // boxed long.
            builder.Property(x => x.Value)
                .HasConversion(
                    to => JsonConvert.SerializeObject(to, JsonSettings),
                    from => JsonConvert.DeserializeObject(from, JsonSettings)
                );
        }
    }
}
