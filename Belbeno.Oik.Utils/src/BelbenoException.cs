using System;

namespace Belbeno.Oik.Utils;

/// <summary>
/// The error the application raises for its own failures (bad input, missing file, wrong thread);
/// callers show or log its Message.
/// </summary>
[Serializable]
public class BelbenoException : Exception
{
    public BelbenoException()
    {
    }

    public BelbenoException(string message) : base(message)
    {
    }

    public BelbenoException(string message, Exception innerException) : base(message, innerException)
    {
    }

    /// <summary>
    /// Some callers pass a second value only to pick an overload (e.g. default(bool?)); it is not kept.
    /// </summary>
    public BelbenoException(string message, object state) : base(message)
    {
    }
}
