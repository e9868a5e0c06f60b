/*
 * Defines an exception that can carry a message and an inner exception, both passed to the
 * ExternalException base constructors.
 */
using System;

namespace Belbeno.Oik.Utils
{
    [Serializable]
    public class BelbenoDebugException : System.Runtime.InteropServices.ExternalException
    {
        public BelbenoDebugException()
        {
        }

        public BelbenoDebugException(string message) : base(message)
        {
        }

        public BelbenoDebugException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
