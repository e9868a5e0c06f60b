// Part of the OPC UA stack stand-in (stands in for the OPC UA binary encoding): the stand-in client and server
// speak line-delimited JSON over TCP; this is how a DataValue travels.

using System.Globalization;
using System.Text.Json.Nodes;

namespace Opc.Ua;

internal static class UaWire
{
    public static JsonObject Encode(DataValue dv) => new()
    {
        ["type"] = dv.WrappedValue.TypeInfo?.BuiltInType.ToString() ?? nameof(BuiltInType.Null),
        ["value"] = dv.Value switch
        {
            null => null,
            DateTime d => d.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture),
            _ => dv.WrappedValue.ToString(),
        },
        ["status"] = dv.StatusCode.Code,
        ["source"] = ToMs(dv.SourceTimestamp),
        ["server"] = ToMs(dv.ServerTimestamp),
    };

    public static DataValue Decode(JsonNode node)
    {
        var type = Enum.Parse<BuiltInType>((string)node["type"]!);
        var text = (string)node["value"];
        return new DataValue(
            new Variant(text == null ? null : TypeInfo.Cast(text, type)),
            (uint)node["status"]!,
            FromMs((long)node["source"]!),
            FromMs((long)node["server"]!));
    }

    private static long ToMs(DateTime t) => t == default ? 0 : new DateTimeOffset(t.ToUniversalTime()).ToUnixTimeMilliseconds();

    private static DateTime FromMs(long ms) => ms == 0 ? default : DateTimeOffset.FromUnixTimeMilliseconds(ms).UtcDateTime;
}
