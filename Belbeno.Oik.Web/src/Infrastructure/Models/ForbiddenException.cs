/*
 * Signals a denied action; the handler in ExceptionUtil answers it with a 403 Forbidden response.
 */
using System;

namespace Belbeno.Oik.Web.Infrastructure.Models
{
    public class ForbiddenException : Exception
    {
        public ForbiddenException() { }
        public ForbiddenException(string message) : base(message) { }
    }
}
