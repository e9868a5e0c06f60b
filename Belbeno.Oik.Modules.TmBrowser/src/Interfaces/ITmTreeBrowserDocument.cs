using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Interfaces;

/// <summary>
/// Обозреватель БД телеметрии (500).
/// </summary>
public interface ITmTreeBrowserDocument : IDocument
{
}
