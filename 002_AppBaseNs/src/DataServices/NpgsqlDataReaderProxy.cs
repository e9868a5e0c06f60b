using Npgsql;

namespace AppBaseNs.DataServices;

/// <summary>
/// Reads a row column by column in select order: each Get...Next reads the next column, and
/// every ReadAsync starts again at the first. ChangeReader points the proxy at another reader.
/// The reader itself is disposed by its owner, not by the proxy.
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

  public int GetInt32Next() => _reader.GetInt32(_ordinal++);

  public bool GetBooleanNext() => _reader.GetBoolean(_ordinal++);

  public Guid GetGuidNext() => _reader.GetGuid(_ordinal++);

  public Guid? GetNullableGuidNext()
  {
    var ordinal = _ordinal++;
    return _reader.IsDBNull(ordinal) ? null : _reader.GetGuid(ordinal);
  }

  public string? GetStringNext()
  {
    var ordinal = _ordinal++;
    return _reader.IsDBNull(ordinal) ? null : _reader.GetString(ordinal);
  }

  public void Dispose()
  {
    _reader = null;
  }
}
