using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Interfaces;

/// <summary>
/// Настройка пользовательских списков (506), side document.
/// </summary>
public interface ITmTagListsManager : IDocument
{
}
