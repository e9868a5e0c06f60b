using System;
using System.Threading.Tasks;
using Npgsql;

namespace Belbeno.Oik.Tm.Interfaces
{
  /// <summary>What every program's infrastructure offers the shared code: the data API and SQL connections.</summary>
  public interface ICommonInfrastructure
  {
    IOikDataApi OikDataApi { get; }

    /// <summary>The logged-in user; null before login.</summary>
    TmUserInfo TmUserInfo { get; }

    ICommonOikSqlConnection CreateOikSqlConnection();
  }

  /// <summary>A connection to the OIK database (PostgreSQL); the caller disposes it.</summary>
  public interface ICommonOikSqlConnection : IDisposable
  {
    NpgsqlConnection DbConnection { get; }

    void Open();

    Task OpenAsync();

    NpgsqlCommand CreateCommand();
  }

  /// <summary>The link state of the TM server connection as shared services see it.</summary>
  public interface ICommonServerService
  {
    bool CheckSqlConnection { get; set; }

    bool IsConnected { get; }

    event EventHandler IsConnectedChanged;

    void NotifyOfAccessProblem();

    void SetTmCid(int tmCid);

    void SetCreateOikSqlConnection(Func<ICommonOikSqlConnection> createOikSqlConnection);
  }

  /// <summary>The SQL side of the data API, exported by the desktop infrastructure.</summary>
  public interface IOikSqlApi
  {
  }
}
