using System;

namespace Belbeno.Oik.Utils;

/// <summary>
/// Thrown to abort an operation the user cancelled (e.g. a close refused by a document); callers
/// catch it as a cancellation, not as an error.
/// </summary>
[Serializable]
public class BelbenoCancelException : Exception
{
    public BelbenoCancelException()
    {
    }
}
