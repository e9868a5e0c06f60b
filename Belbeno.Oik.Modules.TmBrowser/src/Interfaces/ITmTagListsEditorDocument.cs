using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Interfaces;

/// <summary>
/// Редактор пользовательских списков (509).
/// </summary>
public interface ITmTagListsEditorDocument : IDocument
{
}
