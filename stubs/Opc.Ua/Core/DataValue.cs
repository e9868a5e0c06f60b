// Stand-in for Opc.Ua DataValue, Variant, TypeInfo and BuiltInType (OPC Foundation UA stack): a value with its
// built-in type, status and source / server timestamps.

using System.Globalization;

namespace Opc.Ua;

public enum BuiltInType
{
    Null = 0, Boolean = 1, SByte = 2, Byte = 3, Int16 = 4, UInt16 = 5, Int32 = 6, UInt32 = 7, Int64 = 8, UInt64 = 9,
    Float = 10, Double = 11, String = 12, DateTime = 13, Guid = 14, ByteString = 15, XmlElement = 16, NodeId = 17,
    ExpandedNodeId = 18, StatusCode = 19, QualifiedName = 20, LocalizedText = 21, ExtensionObject = 22, DataValue = 23,
    Variant = 24, DiagnosticInfo = 25, Number = 26, Integer = 27, UInteger = 28, Enumeration = 29,
}

public class TypeInfo
{
    public BuiltInType BuiltInType { get; }

    public TypeInfo(BuiltInType builtInType) => BuiltInType = builtInType;

    /// <summary>The built-in type of a .NET scalar value.</summary>
    public static TypeInfo Construct(object value) => new(value switch
    {
        null => BuiltInType.Null,
        bool => BuiltInType.Boolean,
        sbyte => BuiltInType.SByte,
        byte => BuiltInType.Byte,
        short => BuiltInType.Int16,
        ushort => BuiltInType.UInt16,
        int => BuiltInType.Int32,
        uint => BuiltInType.UInt32,
        long => BuiltInType.Int64,
        ulong => BuiltInType.UInt64,
        float => BuiltInType.Float,
        double => BuiltInType.Double,
        string => BuiltInType.String,
        DateTime => BuiltInType.DateTime,
        Guid => BuiltInType.Guid,
        byte[] => BuiltInType.ByteString,
        StatusCode => BuiltInType.StatusCode,
        _ => throw new ServiceResultException(StatusCodes.BadUnexpectedError, $"no built-in type for {value.GetType()}"),
    });

    /// <summary>A value given as text, or as a number / bool of another .NET type, in the built-in type.</summary>
    public static object Cast(object value, BuiltInType type)
    {
        var c = CultureInfo.InvariantCulture;
        // Any type after DateTime, such as Guid or ByteString, throws here, while the library's
        // TypeInfo.Cast converts more of those types.
        return type switch
        {
            BuiltInType.Null => null,
            BuiltInType.Boolean => value is string s ? bool.Parse(s) : Convert.ToBoolean(value, c),
            BuiltInType.SByte => Convert.ToSByte(value, c),
            BuiltInType.Byte => Convert.ToByte(value, c),
            BuiltInType.Int16 => Convert.ToInt16(value, c),
            BuiltInType.UInt16 => Convert.ToUInt16(value, c),
            BuiltInType.Int32 => Convert.ToInt32(value, c),
            BuiltInType.UInt32 => Convert.ToUInt32(value, c),
            BuiltInType.Int64 => Convert.ToInt64(value, c),
            BuiltInType.UInt64 => Convert.ToUInt64(value, c),
            BuiltInType.Float => Convert.ToSingle(value, c),
            BuiltInType.Double => Convert.ToDouble(value, c),
            BuiltInType.String => Convert.ToString(value, c),
            BuiltInType.DateTime => Convert.ToDateTime(value, c).ToUniversalTime(),
            _ => throw new ServiceResultException(StatusCodes.BadUnexpectedError, $"type {type} not supported by the stand-in"),
        };
    }

    public override string ToString() => BuiltInType.ToString();
}

public struct Variant
{
    public object Value { get; }
    public TypeInfo TypeInfo { get; }

    public Variant(object value)
    {
        Value = value;
        // Arrays other than byte[], and non-scalar values such as NodeId or LocalizedText, throw
        // here, while the library's Variant accepts arrays and those types.
        TypeInfo = TypeInfo.Construct(value);
    }

    public override string ToString() => Value switch
    {
        null => "(null)",
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => Value.ToString(),
    };
}

public class DataValue
{
    public Variant WrappedValue { get; set; }
    public object Value => WrappedValue.Value;
    public StatusCode StatusCode { get; set; }
    public DateTime SourceTimestamp { get; set; }
    public DateTime ServerTimestamp { get; set; }

    public DataValue()
    {
    }

    public DataValue(Variant value, StatusCode statusCode, DateTime sourceTimestamp, DateTime serverTimestamp)
    {
        WrappedValue = value;
        StatusCode = statusCode;
        SourceTimestamp = sourceTimestamp;
        ServerTimestamp = serverTimestamp;
    }

    public static bool IsBad(DataValue value) => value == null || StatusCode.IsBad(value.StatusCode);
    public static bool IsNotUncertain(DataValue value) => value != null && StatusCode.IsNotUncertain(value.StatusCode);

    public override string ToString() => WrappedValue.ToString();
}

public class DataValueCollection : List<DataValue>
{
}
