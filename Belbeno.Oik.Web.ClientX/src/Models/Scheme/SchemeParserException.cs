/*
 * Exception type for scheme parsing, with the three usual constructors passing message and inner
 * exception to the base Exception.
 */
using System;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme;

[Serializable]
public class SchemeParserException : Exception
{
    public SchemeParserException()
    {
    }

    public SchemeParserException(string message)
        : base(message)
    {
    }

    public SchemeParserException(string message, Exception inner)
        : base(message, inner)
    {
    }
}
