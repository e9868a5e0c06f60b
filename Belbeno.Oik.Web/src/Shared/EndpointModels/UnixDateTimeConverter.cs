using System.Text.Json;
using System.Text.Json.Serialization;

namespace Belbeno.Oik.Web.Shared.EndpointModels;

/// <summary>
/// Reads a time the API sends as Unix seconds (its short form for values lists); an ISO string or
/// null is read as well. Writes Unix seconds.
/// </summary>
public class UnixDateTimeConverter : JsonConverter<DateTime?>
{
    public override DateTime? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        switch (reader.TokenType)
        {
            case JsonTokenType.Null:
                return null;
            case JsonTokenType.Number:
                return DateTimeOffset.FromUnixTimeSeconds(reader.GetInt64()).LocalDateTime;
            case JsonTokenType.String:
                var s = reader.GetString();
                if (long.TryParse(s, out var seconds)) return DateTimeOffset.FromUnixTimeSeconds(seconds).LocalDateTime;
                return string.IsNullOrEmpty(s) ? null : DateTime.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
            default:
                throw new JsonException($"Unexpected token {reader.TokenType} for a time");
        }
    }

    public override void Write(Utf8JsonWriter writer, DateTime? value, JsonSerializerOptions options)
    {
        if (value is null) writer.WriteNullValue();
        else writer.WriteNumberValue(new DateTimeOffset(value.Value).ToUnixTimeSeconds());
    }
}
