using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Interfaces;

/// <summary>
/// Контроль сигналов (504).
/// </summary>
public interface ITmStatusLookupDocument : IDocument
{
}
