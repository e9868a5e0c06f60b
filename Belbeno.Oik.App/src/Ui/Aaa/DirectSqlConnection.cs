/*
 * Opens the OIK PostgreSQL database through Npgsql, building the connection string from
 * environment variables with local defaults.
 */
using System.Timers;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Model;

namespace AppNs.Ui.Aaa {
    public sealed class DirectSqlConnection : CommonOikSqlConnection {
        #region Construction and destruction

        public DirectSqlConnection() {
        }

        #endregion

        #region Overriden CommonOikSqlConnection members

        /// <summary>
        /// The database of this machine by default; the OIK_DB_HOST, OIK_DB_PORT, OIK_DB_NAME,
        /// OIK_DB_USER and OIK_DB_PASSWORD environment settings point it elsewhere.
        /// </summary>
        protected override string BuildConnectionString()
        {
            // A missing or non-numeric OIK_DB_PORT, such as "54x2", fails int.TryParse and gives
            // 5432. The ?? defaults apply only when a variable is unset. Password has no default.
            var builder = new Npgsql.NpgsqlConnectionStringBuilder
            {
                Host = Environment.GetEnvironmentVariable("OIK_DB_HOST") ?? "127.0.0.1",
                Port = int.TryParse(Environment.GetEnvironmentVariable("OIK_DB_PORT"), out var port) ? port : 5432,
                Database = Environment.GetEnvironmentVariable("OIK_DB_NAME") ?? "oikdb",
                Username = Environment.GetEnvironmentVariable("OIK_DB_USER") ?? "postgres",
                Password = Environment.GetEnvironmentVariable("OIK_DB_PASSWORD"),
            };
            return builder.ConnectionString;
        }

        #endregion
    }
}
