using System.Text.Json;
using System.Text.Json.Serialization;

namespace Belbeno.Oik.Web.Shared.EndpointModels;

/// <summary>
/// A comma-joined list the client keeps as one string, sent as the JSON array of its entries that
/// the API reads into a list (an empty string is an empty array).
/// </summary>
public class CommaListJsonConverter : JsonConverter<string>
{
    public override string Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        return string.Join(",", JsonSerializer.Deserialize<List<string>>(ref reader, options) ?? new List<string>());
    }

    public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options)
    {
        JsonSerializer.Serialize(writer, (value ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries), options);
    }
}
