/*
 * A log entry that stores its text and creation time and displays that time with milliseconds.
 */
using System;

namespace Belbeno.Oik.Modules.Dummy.Documents.BenchmarkDocument
{
    public class LogItem
    {
        public DateTime DateTime { get; }
        public string Text { get; }

        public string TimeDisplay => DateTime.ToString("HH:mm:ss.fff");

        public LogItem(string text)
        {
            DateTime = DateTime.Now;
            Text = text;
        }
    }
}
