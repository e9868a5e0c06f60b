/*
 * Exception type for scheme parser errors, marked serializable, with the three usual constructors:
 * empty, message only, and message plus inner exception.
 */
using System;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel;

[Serializable]
public class CimSchemeParserException : Exception
{
    public CimSchemeParserException()
    {
    }

    public CimSchemeParserException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Keeps the caught exception as InnerException so its cause stays available.
    /// </summary>
    public CimSchemeParserException(string message, Exception inner)
        : base(message, inner)
    {
    }
}
