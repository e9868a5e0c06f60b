using System;
using Belbeno.Oik.Utils;

namespace AppBaseNs.Interfaces
{
    /// <summary>
    /// Thrown when an operation is called off on purpose (a document refusing to close, the user
    /// cancelling a process); callers catch it and stop quietly.
    /// </summary>
    [Serializable]
    public class BelbenoCancelException : BelbenoException
    {
        public BelbenoCancelException()
        {
        }
    }
}
