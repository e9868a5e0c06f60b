using System;
using System.Threading.Tasks;
using Belbeno.Oik.Tm.Interfaces;
using Npgsql;

namespace Belbeno.Oik.Tm.Model
{
  /// <summary>
  /// A connection to the OIK database built from the connection string a subclass gives.
  /// The Npgsql connection is created on first use and disposed with this object.
  /// </summary>
  public abstract class CommonOikSqlConnection : ICommonOikSqlConnection
  {
    private NpgsqlConnection _connection;

    public NpgsqlConnection DbConnection => _connection ??= new NpgsqlConnection(BuildConnectionString());

    protected abstract string BuildConnectionString();

    public void Open()
    {
      if (DbConnection.State != System.Data.ConnectionState.Open)
      {
        DbConnection.Open();
      }
    }

    public async Task OpenAsync()
    {
      if (DbConnection.State != System.Data.ConnectionState.Open)
      {
        await DbConnection.OpenAsync().ConfigureAwait(false);
      }
    }

    public NpgsqlCommand CreateCommand() => DbConnection.CreateCommand();

    public void Dispose()
    {
      _connection?.Dispose();
      _connection = null;
      GC.SuppressFinalize(this);
    }
  }
}
