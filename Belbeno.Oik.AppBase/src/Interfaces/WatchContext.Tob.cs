using Serilog.Events;

namespace AppBaseNs.Interfaces
{
    public partial class WatchContext
    {
        /// <summary>Starts the timing if it was stopped (a step of the TOB update begins).</summary>
        public void EnsureStart() => _stopwatch.Start();

        /// <summary>Logs a finished step with the time elapsed since the start.</summary>
        public void AddMessage(string message) =>
            JoLog.Write(LogEventLevel.Information, $"{ElapsedMilliseconds} ms, {message}");
    }
}
