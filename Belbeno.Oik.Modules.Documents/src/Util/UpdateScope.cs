using System;

namespace Belbeno.Oik.Modules.Documents;

/// <summary>
/// Calls begin when made and end when disposed: a workbook's layout updates are suspended for the
/// length of a using block (the Excel dashboard's telemetry, series and script updates).
/// </summary>
public sealed class UpdateScope : IDisposable
{
    private readonly Action _end;

    public UpdateScope(Action begin, Action end)
    {
        _end = end;
        begin();
    }

    public void Dispose() => _end();
}
