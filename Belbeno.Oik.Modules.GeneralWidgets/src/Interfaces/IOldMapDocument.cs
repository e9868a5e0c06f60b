using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.GeneralWidgets.Interfaces
{
    public interface IOldMapDocument : IDocument
    {
    }

    /// <summary>
    /// The old map document's view; the map is released when the document closes.
    /// </summary>
    public interface IOldMapDocumentView
    {
        void DisposeMap();
    }
}
