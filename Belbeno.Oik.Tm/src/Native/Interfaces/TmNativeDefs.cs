using System.Runtime.InteropServices;

namespace Belbeno.Oik.Tm.Native.Interfaces;

/// <summary>
/// Structures and enums of the TM server's native client API, as the library and the tasks use them.
/// </summary>
public static class TmNativeDefs
{
    /// <summary>
    /// TM data types as the server numbers them.
    /// </summary>
    public enum TmDataTypes : ushort
    {
        Status = 0x8000,
        Analog = 0x8001,
        AnalogInteger = 0x8002,
        Accum = 0x8004,
    }

    /// <summary>
    /// Address of a TM point: channel, RTU, point.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TAdrTm
    {
        public short Ch;
        public short RTU;
        public short Point;
    }

    /// <summary>
    /// Raw value of a point: one of the three forms, by the type bits of the value.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct TValueUnion
    {
        [FieldOffset(0)] public uint Ulong;
        [FieldOffset(0)] public byte Uchar;
        [FieldOffset(0)] public float Flt;
    }

    /// <summary>
    /// A value with its address, bit count, type bits and flags.
    /// Type bits: 0x10 digital, 0x80 analog (with 0x40 float, else integer); bit 0 with Flags = 1 marks the value invalid.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TValueAndFlagsUnion
    {
        public TAdrTm Adr;
        public TValueUnion Value;
        public byte Bits;
        public byte Type;
        public ushort Flags;
    }

    /// <summary>
    /// Time of a value: local unix seconds, milliseconds, extended flags (0x08 = quality given).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TExtTime
    {
        public uint Sec;
        public ushort Ms;
        public byte Flags;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TTimedValueAndFlagsUnion
    {
        public TValueAndFlagsUnion Vf;
        public TExtTime Xt;
    }

    /// <summary>
    /// Computer information block of the configuration service.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ComputerInfoS
    {
        public uint Len;
        public uint Acp;
        public uint Oemcp;
        public uint UptimeSec;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string ComputerName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string CfsVersion;
    }

    /// <summary>
    /// Event log index: M holds local unix seconds (high 32 bits) and milliseconds (bits 16..31), R the log position.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TTMSElix
    {
        public ulong R;
        public ulong M;
    }

    /// <summary>
    /// Status data of a status-change event.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct StatusData
    {
        public ushort State;
        public ushort ClassId;
        public ushort Flags;
    }

    /// <summary>
    /// Status data of a status-change event with the extended state and the change time.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct StatusDataEx
    {
        public ushort State;
        public ushort ClassId;
        public ushort Flags;
        public ushort S2;
        public uint ChangeTime;
        public ushort ChangeMs;
    }
}
