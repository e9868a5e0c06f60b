/*
 * Signals a missing resource; the handler in ExceptionUtil answers it with a 404 Not Found
 * response.
 */
using System;

namespace Belbeno.Oik.Web.Infrastructure.Models
{
    public class NotFoundException : Exception
    {
        public NotFoundException() { }
        public NotFoundException(string message) : base(message) { }
    }
}
