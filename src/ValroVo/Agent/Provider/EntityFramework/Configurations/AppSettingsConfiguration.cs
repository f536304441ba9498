/*
 * Maps per-application settings to the "AppSettings" table. A row is keyed by setting name plus
 * application. Its untyped Value is stored as JSON text, written and read with one shared set of
 * serializer options. AppSettingsRepository relies on this key to find the single row it updates
 * or creates.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using ValroVo.Agent.Domain.Core.Common;
using ValroVo.Agent.Domain.Core.Common.Converters;
using System.Text.Json;

namespace ValroVo.Agent.Provider.EntityFramework.Configurations
{
    public class AppSettingsConfiguration : IEntityTypeConfiguration<AppSettings>
    {
        /// <summary>
        /// Built once and reused by both conversion lambdas, so reads parse with the same rules
        /// used for writes. Names match case-insensitively and trailing commas are accepted.
        /// </summary>
        private static readonly JsonSerializerOptions s_serializerOptions = new JsonSerializerOptions()
        {
            AllowTrailingCommas = true,
            PropertyNameCaseInsensitive = true,
            Converters = { new ObjectToInferredTypesConverter() }
        };

        public void Configure(EntityTypeBuilder<AppSettings> builder)
        {
            builder.ToTable("AppSettings");

            // Composite key, so the same setting name can appear once per application, for example
            // "Timeout" for two different applications.
            builder.HasKey(x => new { x.Name, x.Application });

            builder.Property(x => x.Name)
                   .HasColumnName(nameof(AppSettings.Name));

            builder.Property(x => x.Application)
                   .HasColumnName(nameof(AppSettings.Application));

            // Value is an object, so it is stored as serialized JSON. The number 5 becomes the
            // text 5, and the string abc becomes "abc" with quotes. Reading deserializes back to
            // object through the same options.
            builder.Property(x => x.Value)
                   .HasConversion(
                        to => JsonSerializer.Serialize(to, s_serializerOptions),
                        from => JsonSerializer.Deserialize<object>(from, s_serializerOptions));
        }
    }
}
