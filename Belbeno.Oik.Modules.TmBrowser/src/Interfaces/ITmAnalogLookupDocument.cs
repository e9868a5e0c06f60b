using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Interfaces;

/// <summary>
/// Контроль измерений (505).
/// </summary>
public interface ITmAnalogLookupDocument : IDocument
{
}
