using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Interfaces;

/// <summary>
/// База телеметрии для боковой панели (508); the owner decides what a chosen tag is used for.
/// </summary>
public interface ITmSideTreeBrowserDocument : IDocument
{
    void SetOwnerIsScheme(IDocument owner);

    void SetOwnerIsSimpleGraph(IDocument owner);

    void SetOwnerIsTmTagListsEditor(IDocument owner);
}
