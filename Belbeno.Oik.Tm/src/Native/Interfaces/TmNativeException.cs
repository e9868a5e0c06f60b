namespace Belbeno.Oik.Tm.Native.Interfaces;

/// <summary>
/// A TM server call that failed (no connection, refused, error answer).
/// </summary>
public class TmNativeException : Exception
{
    public TmNativeException(string message) : base(message)
    {
    }

    /// <summary>
    /// The server's error code, when it gives one.
    /// </summary>
    public uint Code { get; init; }
}
