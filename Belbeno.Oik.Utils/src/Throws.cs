/*
 * Helpers that always throw, and build messages with null shown as "Null". SafeReThrow wraps
 * Npgsql PostgresException in BelbenoException and throws any other exception object as it is.
 */
using System;
using Npgsql;

namespace Belbeno.Oik.Utils;

public static class Throws
{
    public static void InvalidArgument(string parameterName, object value)
    {
        // For example, InvalidArgument("id", null) throws "'id' cannot equal Null." with ParamName
        // "id".
        throw new ArgumentException(string.Format(System.Globalization.CultureInfo.CurrentCulture, "'{0}' cannot equal {1}.", parameterName, value ?? "Null"), parameterName);
    }

    public static void InvalidValue(string parameterName, object value)
    {
        throw new SystemException(string.Format(System.Globalization.CultureInfo.CurrentCulture, "'{0}' cannot equal {1}.", parameterName, value ?? "Null"));
    }

    public static void Error()
    {
        throw new SystemException("ERROR");
    }

    public static void Error(string text)
    {
        throw new SystemException(text);
    }

    public static void SafeReThrow(Exception exception, string message = null)
    {
        switch (exception)
        {
            case PostgresException:
                // When no message is given, the text "SafeReThrow" is used.
                throw new BelbenoException(message ?? nameof(SafeReThrow), exception);
            default:
                throw exception;
        }
    }
}
