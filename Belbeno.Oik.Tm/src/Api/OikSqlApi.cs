using System.ComponentModel.Composition;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Model;
using Npgsql;

namespace Belbeno.Oik.Tm.Api;

/// <summary>
/// The SQL side of the data API: where the OIK database is and connections to it. Host, port,
/// database and credentials come from the settings (environment OIK_DB_HOST, OIK_DB_PORT,
/// OIK_DB_NAME, OIK_DB_USER, OIK_DB_PASSWORD; this machine's oikdb by default), or from the TM
/// server's answer to the SQL-credential call (UseTmServerCredentials).
/// </summary>
[Export(typeof(OikSqlApi))]
[PartCreationPolicy(CreationPolicy.Shared)]
public class OikSqlApi : IOikSqlApi
{
    public string Host { get; private set; } = Setting("OIK_DB_HOST", "127.0.0.1");
    public int Port { get; private set; } = int.TryParse(Setting("OIK_DB_PORT", ""), out var port) ? port : 5432;
    public string Database { get; } = Setting("OIK_DB_NAME", "oikdb");
    public string Username { get; private set; } = Setting("OIK_DB_USER", "oik");
    public string Password { get; private set; } = Setting("OIK_DB_PASSWORD", "oik");

    /// <summary>The name the connections show in the server's activity list.</summary>
    public string ApplicationName { get; set; } = "Belbeno.Oik";

    private static string Setting(string name, string defaultValue) =>
        Environment.GetEnvironmentVariable(name) is { Length: > 0 } value ? value : defaultValue;

    /// <summary>
    /// Takes the database login the TM server gives and the port of its SQL redirector. False (and the
    /// settings stay) when the server gives none.
    /// </summary>
    public bool UseTmServerCredentials(int cid, string tmServer)
    {
        if (!Tms.TryGetSqlUsernamePassword(cid, tmServer, out var username, out var password)) return false;
        Username = username;
        Password = password;
        Port = Tms.OpenSqlRedirector(cid);
        return true;
    }

    public string ConnectionString => new NpgsqlConnectionStringBuilder
    {
        Host = Host,
        Port = Port,
        Database = Database,
        Username = Username,
        Password = Password,
        ApplicationName = ApplicationName,
    }.ConnectionString;

    /// <summary>
    /// A new connection (not opened yet); the caller disposes it.
    /// </summary>
    public ICommonOikSqlConnection CreateConnection() => new Connection(ConnectionString);

    private sealed class Connection(string connectionString) : CommonOikSqlConnection
    {
        protected override string BuildConnectionString() => connectionString;
    }
}
