using AppBaseNs.Interfaces;
using Belbeno.Oik.Tm.Model;
using Npgsql;
using Serilog.Events;

namespace AppBaseNs.InfrastructureNs
{
    /// <summary>
    /// A connection to the OIK database with the data API's SQL settings (or a direct connection
    /// string), with or without pooling. The server's notices and notifications are written to the
    /// log under the connection's label while their printing is on. OikDebugLevel and
    /// VerbosityGroup are kept for the callers that read them back.
    /// </summary>
    public sealed class OikSqlConnection : CommonOikSqlConnection, IOikSqlConnection
    {
        private readonly Infrastructure _infr;
        private readonly bool _usePool;

        public OikSqlConnection(Infrastructure infr, bool usePool)
        {
            _infr = infr;
            _usePool = usePool;
        }

        public string Label { get; set; }
        public bool IsDebugMode { get; set; }
        public string DirectConnectionString { get; set; }
        public bool IsPrintNotification { get; set; } = true;
        public bool IsPrintNotice { get; set; } = true;
        public int ClientMinMessagesDebugLevel { get; set; }
        public int OikDebugLevel { get; set; }
        public int VerbosityGroup { get; set; }

        protected override string BuildConnectionString()
        {
            var builder = new NpgsqlConnectionStringBuilder(DirectConnectionString ?? _infr.OikSqlApi.ConnectionString)
            {
                Pooling = _usePool,
            };
            builder.ApplicationName = string.IsNullOrEmpty(Label)
                ? _infr.ConnectionIdentityPrefix
                : _infr.ConnectionIdentityPrefix + Label;
            return builder.ConnectionString;
        }

        public new async Task OpenAsync() => await OpenAsync(CancellationToken.None);

        public async Task OpenAsync(CancellationToken cancellationToken)
        {
            Subscribe();
            await DbConnection.OpenAsync(cancellationToken).ConfigureAwait(false);
            await ApplySessionSettingsAsync().ConfigureAwait(false);
        }

        public new void Open()
        {
            Subscribe();
            DbConnection.Open();
            ApplySessionSettingsAsync().GetAwaiter().GetResult();
        }

        public void Close() => DbConnection.Close();

        private bool _isSubscribed;

        private void Subscribe()
        {
            if (_isSubscribed) return;
            _isSubscribed = true;
            DbConnection.Notice += (_, e) =>
            {
                if (IsPrintNotice || IsDebugMode)
                    JoLog.Write(LogEventLevel.Information, $"[{Label}] {e.Notice.Severity}: {e.Notice.MessageText}");
            };
            DbConnection.Notification += (_, e) =>
            {
                if (IsPrintNotification)
                    JoLog.Write(LogEventLevel.Information, $"[{Label}] {e.Channel}: {e.Payload}");
            };
        }

        /// <summary>The client's message level of the session (PostgreSQL's debug1..debug5) when one is set.</summary>
        private async Task ApplySessionSettingsAsync()
        {
            if (ClientMinMessagesDebugLevel <= 0)
                return;
            await using var command = DbConnection.CreateCommand();
            command.CommandText = "SELECT set_config('client_min_messages', @messages, false)";
            command.Parameters.AddWithValue("messages", "debug" + Math.Clamp(ClientMinMessagesDebugLevel, 1, 5));
            await command.ExecuteNonQueryAsync().ConfigureAwait(false);
        }
    }
}
