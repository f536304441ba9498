/*
 * Converter for object-typed JSON that yields plain CLR values instead of JsonElement, and writes
 * each value using its runtime type.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ValroVo.Agent.Domain.Core.Common.Converters;

public class ObjectToInferredTypesConverter : JsonConverter<object>
{
	public override void Write(Utf8JsonWriter writer, object value, JsonSerializerOptions options)
	{
		JsonSerializer.Serialize(writer, value, value.GetType(), options);
	}

	public override object Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
	{
		return reader.TokenType switch
		{
			JsonTokenType.Null => null,
			JsonTokenType.True => true,
			JsonTokenType.False => false,
			JsonTokenType.Number => reader.GetDouble(),
			JsonTokenType.String when reader.TryGetDateTime(out var date) => date,
			JsonTokenType.String => reader.GetString(),
			JsonTokenType.StartArray => JsonSerializer.Deserialize<IEnumerable<object>>(ref reader, options),
			JsonTokenType.StartObject => JsonSerializer.Deserialize<Dictionary<string, object?>>(ref reader, options),
			_ => JsonDocument.ParseValue(ref reader).RootElement.Clone()
		};
	}
}
