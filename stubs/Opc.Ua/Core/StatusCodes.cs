// Stand-in for Opc.Ua StatusCode, StatusCodes, ServiceResult and ServiceResultException (OPC Foundation UA stack):
// the 32-bit status of an OPC UA value or call; the two top bits give its severity (00 good, 01 uncertain, 1x bad).

using System.Reflection;

namespace Opc.Ua;

/// <summary>
/// This stub names only these codes, while the library's StatusCodes class defines the full set, so
/// StatusCode.ToString here prints any other code as eight hex digits.
/// </summary>
public static class StatusCodes
{
    public const uint Good = 0x00000000;
    public const uint Bad = 0x80000000;
    public const uint BadUnexpectedError = 0x80010000;
    public const uint BadCommunicationError = 0x80050000;
    public const uint BadTimeout = 0x800A0000;
    public const uint BadCertificateUntrusted = 0x801A0000;
    public const uint BadIdentityTokenRejected = 0x80210000;
    public const uint BadNodeIdUnknown = 0x80340000;
    public const uint BadAttributeIdInvalid = 0x80350000;
    public const uint BadNoMatch = 0x806F0000;
    public const uint BadConfigurationError = 0x80890000;
    public const uint BadNotConnected = 0x808A0000;
    public const uint UncertainLastUsableValue = 0x40900000;
    public const uint UncertainSensorNotAccurate = 0x40930000;
}

public readonly struct StatusCode : IEquatable<StatusCode>
{
    public uint Code { get; }

    public StatusCode(uint code) => Code = code;

    public static bool IsGood(StatusCode code) => (code.Code & 0xC0000000) == 0;
    public static bool IsBad(StatusCode code) => (code.Code & 0x80000000) != 0;
    public static bool IsUncertain(StatusCode code) => (code.Code & 0xC0000000) == 0x40000000;
    public static bool IsNotUncertain(StatusCode code) => !IsUncertain(code);

    public static implicit operator StatusCode(uint code) => new(code);
    public static explicit operator uint(StatusCode code) => code.Code;
    public static bool operator ==(StatusCode a, uint b) => a.Code == b;
    public static bool operator !=(StatusCode a, uint b) => a.Code != b;
    public bool Equals(StatusCode other) => Code == other.Code;
    public override bool Equals(object obj) => obj is StatusCode s && Equals(s) || obj is uint u && Code == u;
    public override int GetHashCode() => (int)Code;

    private static readonly Dictionary<uint, string> Names = typeof(StatusCodes)
        .GetFields(BindingFlags.Public | BindingFlags.Static)
        .GroupBy(f => (uint)f.GetValue(null)!).ToDictionary(g => g.Key, g => g.First().Name);

    public override string ToString()
        => Names.TryGetValue(Code & 0xFFFF0000, out var name) ? name : $"0x{Code:X8}";
}

public class ServiceResult
{
    public StatusCode StatusCode { get; }
    public string LocalizedText { get; }

    public ServiceResult(StatusCode code, string text = null)
    {
        StatusCode = code;
        LocalizedText = text;
    }

    public override string ToString() => LocalizedText == null ? StatusCode.ToString() : $"{StatusCode} {LocalizedText}";
}

public class ServiceResultException : Exception
{
    public StatusCode StatusCode { get; }

    public ServiceResultException(StatusCode code, string message = null)
        : base(message == null ? code.ToString() : $"{code}: {message}") => StatusCode = code;
}
