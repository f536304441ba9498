using System.Text.Json;

namespace ValroVo.Agent.Application.Core.Common.Dtos
{
    /// <summary>
    /// Settings as received from JSON, with JSON scalars turned into plain strings, numbers and
    /// booleans.
    /// </summary>
    public record UpdateSettingsData
    {
        private IDictionary<string, object> _settings;

        public IDictionary<string, object> Settings
        {
            get => this._settings;
            // The init accessor converts and stores the same dictionary instance, so the caller's
            // dictionary is changed in place.
            init => this.ToStrongTypeSettingsDictionary(value);
        }

        private void ToStrongTypeSettingsDictionary(IDictionary<string, object> settings)
        {
            // A null input leaves the backing field null, so Settings then returns null.
            if (settings is null)
            {
                return;
            }

            // The keys are read lazily from the dictionary being written, and some dictionary
            // types throw when it changes during enumeration.
            var keys = settings.Select(setting => setting.Key);
            foreach (var key in keys)
            {
                var rawValue = settings[key];

                // Values that are not JsonElement are kept as they are.
                if (rawValue is not JsonElement jsonElement)
                {
                    continue;
                }
                    
                settings[key] = GetStrongType(jsonElement);
            }

            _settings = settings;
        }

        /// <summary>
        /// Numbers are read as Int32 when they fit, else as double; objects, arrays and JSON null
        /// become null.
        /// </summary>
        private static object? GetStrongType(JsonElement jsonElement) => jsonElement.ValueKind switch
        {
            JsonValueKind.String => jsonElement.GetString(),
            JsonValueKind.Number => jsonElement.TryGetInt32(out var number) ? (object)number : jsonElement.GetDouble(),
            JsonValueKind.True or JsonValueKind.False => jsonElement.GetBoolean(),
            _ => null
        };
    }
}
