using Npgsql;

namespace AppBaseNs.DataServices;

/// <summary>
/// Reads a row column by column in select order: each Get...Next reads the next column, and
/// every ReadAsync starts again at the first. A NULL reads as the type's default (0, false,
/// Guid.Empty) or, for the nullable and string forms, as null. ChangeReader points the proxy at
/// another reader. The reader itself is disposed by its owner, not by the proxy.
/// </summary>
public sealed class NpgsqlDataReaderProxy : IDisposable
{
  private NpgsqlDataReader _reader;
  private int _ordinal;

  public NpgsqlDataReaderProxy(NpgsqlDataReader reader)
  {
    _reader = reader;
  }

  public void ChangeReader(NpgsqlDataReader reader)
  {
    _reader = reader;
    _ordinal = 0;
  }

  public async Task<bool> ReadAsync(CancellationToken cancellationToken)
  {
    _ordinal = 0;
    return await _reader.ReadAsync(cancellationToken);
  }

  public int GetInt32Next() => GetNext(_reader.GetInt32);

  public bool GetBooleanNext() => GetNext(_reader.GetBoolean);

  public Guid GetGuidNext() => GetNext(_reader.GetGuid);

  public Guid? GetNullableGuidNext() => GetNext<Guid?>(ordinal => _reader.GetGuid(ordinal));

  public string? GetStringNext() => GetNext(_reader.GetString);

  private T GetNext<T>(Func<int, T> read)
  {
    var ordinal = _ordinal++;
    return _reader.IsDBNull(ordinal) ? default : read(ordinal);
  }

  public void Dispose()
  {
    _reader = null;
  }
}
