using System;
using Belbeno.Oik.Utils;

namespace AppBaseNs.Interfaces
{
    /// <summary>
    /// Wraps an error that is only to be logged (ExceptionPolicy.ThrowIgnoreException); catchers
    /// log it and go on instead of rethrowing.
    /// </summary>
    [Serializable]
    public class BelbenoIgnoreException : BelbenoException
    {
        public BelbenoIgnoreException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
