// Stand-in for SerilogTimings: Logger.OperationAt(level).Time(template, args) gives a scope that, when
// disposed, writes "<template> completed in <elapsed> ms" to the logger at the given level.
using System.Diagnostics;
using Serilog;
using Serilog.Events;

namespace SerilogTimings
{
    public class Operation : IDisposable
    {
        readonly ILogger _logger;
        readonly LogEventLevel _level;
        readonly string _messageTemplate;
        readonly object[] _args;
        readonly Stopwatch _stopwatch = Stopwatch.StartNew();
        bool _completed;

        internal Operation(ILogger logger, LogEventLevel level, string messageTemplate, object[] args)
        {
            _logger = logger;
            _level = level;
            _messageTemplate = messageTemplate;
            _args = args ?? Array.Empty<object>();
        }

        public void Dispose()
        {
            if (_completed) return;
            _completed = true;
            _stopwatch.Stop();
            _logger.Write(_level, $"{_messageTemplate} completed in {{Elapsed:0.0}} ms", _args.Append(_stopwatch.Elapsed.TotalMilliseconds).ToArray());
        }
    }

    public class LevelledOperation
    {
        readonly ILogger _logger;
        readonly LogEventLevel _completion;

        internal LevelledOperation(ILogger logger, LogEventLevel completion)
        {
            _logger = logger;
            _completion = completion;
        }

        public IDisposable Time(string messageTemplate, params object[] args) => new Operation(_logger, _completion, messageTemplate, args);
    }
}

namespace SerilogTimings.Extensions
{
    public static class LoggerOperationExtensions
    {
        /// <summary>
        /// This stub takes only the completion level; SerilogTimings' OperationAt also accepts an
        /// optional abandonment level.
        /// </summary>
        public static LevelledOperation OperationAt(this ILogger logger, LogEventLevel completion)
            => new LevelledOperation(logger, completion);
    }
}
