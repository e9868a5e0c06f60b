/*
 * Exception subclass with the three standard constructors, each forwarding its message and inner
 * exception to Exception unchanged.
 */
using System;

namespace Belbeno.Oik.Modules.Scheme.CimModel
{
    [Serializable]
    public class CimParserException : Exception
    {
        public CimParserException()
        { }

        public CimParserException(string message)
        : base(message)
        { }

        public CimParserException(string message, Exception inner)
        : base(message, inner)
        { }
    }
}
