/*
 * Signals a token failure; the handler in ExceptionUtil answers it with 401 Unauthorized.
 */
using System;

namespace Belbeno.Oik.Web.Infrastructure.Models
{
    public class TokenException : Exception
    {
        public TokenException() { }
        public TokenException(string message) : base(message) { }
    }
}
