/*
 * Wraps a byte array in a MemoryStream that logs from its finalizer. Stream.Close suppresses
 * finalization, so only instances never closed or disposed write that log entry.
 */
using AppBaseNs.Interfaces;
using Serilog.Events;

namespace AppNs.Ui.Aaa
{

    public class MyMemoryStream : System.IO.MemoryStream
    {
        public MyMemoryStream(byte[] buffer) : base(buffer)
        {

        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        ~MyMemoryStream()
        {
            JoLog.Write(LogEventLevel.Information, 99, 10, () => $"~{nameof(MyMemoryStream)}()"); 
        }
    }
}
