using System;

namespace Belbeno.Oik.Utils;

/// <summary>
/// An error that the catching code only logs instead of showing or rethrowing (the poll helpers
/// raise it when asked to throw an ignorable exception).
/// </summary>
[Serializable]
public class BelbenoIgnoreException : BelbenoException
{
    public BelbenoIgnoreException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
