namespace Belbeno.Oik.Tm.Native.Interfaces;

/// <summary>
/// A TM server call that failed (no connection, refused, error answer).
/// </summary>
public class TmNativeException : Exception
{
    public TmNativeException(string message) : base(message)
    {
    }
}
