/*
 * An Exception subclass with the three usual constructors: no arguments, a message, or a message
 * plus the inner exception that caused the failure.
 */
using System;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme
{
    [Serializable]
    public class CimSchemeParserException : Exception
    {
        public CimSchemeParserException()
        {
        }

        public CimSchemeParserException(string message) : base(message)
        {
        }

        public CimSchemeParserException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
