using System;

namespace Belbeno.Oik.Utils;

/// <summary>
/// Thrown to abort a whole operation the user cancelled (a close that must not go on, a process
/// dialog's body); callers catch it apart from other errors and treat it as a cancel.
/// </summary>
[Serializable]
public class BelbenoCancelException : BelbenoException
{
}
