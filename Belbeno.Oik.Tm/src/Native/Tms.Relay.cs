using System.Text.Json.Nodes;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Tm.Helpers;

public static partial class Tms
{
    /// <summary>
    /// Follows the statuses: each change arrives on the callback as a "CM" datagram (type 0x8100)
    /// carrying the 1-based index of the address in this list. Replaces the previous list.
    /// </summary>
    public static void SubscribeToRelay(int cid, List<TmAddr> addrs)
    {
        var list = new JsonArray();
        foreach (var a in addrs) list.Add(new JsonArray(a.Ch, a.Rtu, a.Point));
        NativeImpl.Call(cid, "relay", new JsonObject { ["addrs"] = list });
    }
}
