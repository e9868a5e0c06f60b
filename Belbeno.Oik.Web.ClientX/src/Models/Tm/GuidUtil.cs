namespace Belbeno.Oik.Web.ClientX.Models.Tm;

/// <summary>
/// CIM model ids built from a scheme object's address, as the model (topology) service and the
/// API key them: bytes 0..3 the scheme, 4..7 the object, 8 a marker, 9 the scope (CimGuidScope),
/// the rest zero. The same rule as the Tm library's GuidUtil, which the web client cannot load.
/// </summary>
public static class GuidUtil
{
    private const byte Marker = 0xC1;

    public static Guid EncodeCimEquipment(int scheme, int obj)
    {
        var bytes = new byte[16];
        BitConverter.TryWriteBytes(bytes.AsSpan(0, 4), (uint)scheme);
        BitConverter.TryWriteBytes(bytes.AsSpan(4, 4), obj);
        bytes[8] = Marker;
        bytes[9] = (byte)CimGuidScope.Equipment;
        return new Guid(bytes);
    }

    public static bool TryDecodeCimEquipment(Guid id, out uint scheme, out int obj)
    {
        var bytes = id.ToByteArray();
        scheme = 0;
        obj = 0;
        if (bytes[8] != Marker || bytes[9] != (byte)CimGuidScope.Equipment || bytes[10..].Any(b => b != 0))
            return false;

        scheme = BitConverter.ToUInt32(bytes, 0);
        obj = BitConverter.ToInt32(bytes, 4);
        return true;
    }
}
