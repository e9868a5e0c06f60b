/*
 * Exception type with the three usual constructors: none, a message, and a message with an inner
 * exception; it adds no data of its own.
 */
namespace Belbeno.Oik.Web.ClientX.Models;

public class TelecontrolPasswordRequiredException : Exception
{
    public TelecontrolPasswordRequiredException() { }

    public TelecontrolPasswordRequiredException(string message)
        : base(message) { }

    public TelecontrolPasswordRequiredException(string message, Exception inner)
        : base(message, inner) { }
}
