using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Interfaces;

/// <summary>
/// Пользовательские списки (507).
/// </summary>
public interface ITmTagListsDocument : IDocument
{
}
