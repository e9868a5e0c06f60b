/*
 * Signals that a server is not connected; the handler in ExceptionUtil answers it with a 502 Bad
 * Gateway response.
 */
using System;

namespace Belbeno.Oik.Web.Infrastructure.Models
{
    public class ServerNotConnectedException : Exception
    {
        public ServerNotConnectedException() { }
        public ServerNotConnectedException(string message) : base(message) { }
    }
}
