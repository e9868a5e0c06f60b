using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Model;
using Npgsql;

namespace Belbeno.Oik.Tm
{
    /// <summary>
    /// A connection to the database of an archive server (by its pipe name) with the login the TM server
    /// hands out to the user of the encoded credentials (Tms.EncodeCredentials).
    /// </summary>
    public class RbsSqlConnection : CommonOikSqlConnection, IAsyncDisposable
    {
        private readonly string _encodedCredentials;
        private readonly string _pipeName;

        public RbsSqlConnection(string encodedCredentials, string pipeName)
        {
            _encodedCredentials = encodedCredentials;
            _pipeName = pipeName;
        }

        protected override string BuildConnectionString()
        {
            var cid = Tms.Connect(_encodedCredentials, _pipeName, "<Oik-Webadmin-Sql>", Tms.EmptyTmCallbackDelegate,
                IntPtr.Zero, true);
            if (cid == 0) throw new InvalidOperationException("Нет соединения с сервером");
            try
            {
                var port = Tms.OpenSqlRedirector(cid);
                Tms.TryGetSqlUsernamePassword(cid, _pipeName, out var user, out var password);
                return new NpgsqlConnectionStringBuilder
                {
                    Host = "127.0.0.1", Port = port, Database = "oikdb", Username = user, Password = password,
                }.ConnectionString;
            }
            finally
            {
                Tms.Disconnect(cid);
            }
        }

        public ValueTask DisposeAsync()
        {
            Dispose();
            return ValueTask.CompletedTask;
        }
    }
}
