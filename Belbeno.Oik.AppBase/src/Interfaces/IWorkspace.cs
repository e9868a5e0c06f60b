/*
 * Declares what a holder's content offers. This covers identity, through a settable WorkspaceId
 * and a read-only RuntimeId; display names and icon; design mode; and access to the current
 * document. It also covers serialization to a file, a StringBuilder or an XmlWriter, and loading
 * through an adapter made for a WorkspaceLoader. ITilesWorkspace adds a tile collection and a tile
 * scale.
 */
using System.Windows.Input;
using System.Xml;
using AppBaseNs.IO;
using Caliburn.Micro;

namespace AppBaseNs.Interfaces
{
    /// <summary>The content of a workspace holder (a tab, an extra window, the split panel): a canvas or tiles workspace.</summary>
    public interface IWorkspace : IScreen
    {
        WorkspaceType WorkspaceType { get; }
        Guid WorkspaceId { get; set; }
        int RuntimeId { get; }
        string WorkspaceName { get; set; }
        string Description { get; set; }
        DisplayNameType ShortDisplayNameType { get; set; }
        string ShortDisplayName { get; }
        string FullDisplayName { get; }
        Uri IconUri { get; }
        bool IsIcon { get; }
        WorkspaceOwnerType OwnerType { get; }
        /// <summary>
        /// IsViewLoaded reports the view's state at the moment of the call; WaitViewLoadedAsync
        /// below lets a caller await it instead of polling.
        /// </summary>
        bool IsViewLoaded { get; }
        bool IsSelected { get; set; }
        bool IsDesignMode { get; set; }
        bool CanRelevantDesignMode { get; }
        bool IsRelevantDesignMode { get; }
        IModalScreen ModalScreen { get; }
        ICommand UiCloseCommand { get; }

        string GetToolCollectionKey();
        void NotifyOfDisplayPropertiesChange();
        bool HasIdentity();
        bool IsTrue(Guid? id);
        IWorkspaceHolder TryGetWorkspaceHolder();
        bool IsLoose();
        Task WaitViewLoadedAsync();
        IDocument GetCurrentDocument();
        void ActivateExistedDocument(DocumentWithLocation location);
        void ValidateFocus();
        void ForceActivateContent();
        void Close();
        void SerializeToFile(string filePath);
        void SerializeToString(System.Text.StringBuilder sb, string rootElementName, XmlWriterSettings writerSettings = null);
        void SerializeToXmlWriter(XmlWriter xmlWriter, string rootElementName);
        WorkspaceLoader.AdapterBase CreateLoaderAdapter(WorkspaceLoader loader);
        /// <summary>
        /// The second overload takes the DocumentIterationContext from the caller; in both, the
        /// callback gets a context and each visited document as T.
        /// </summary>
        void IterateRegularDocuments<T>(Action<DocumentIterationContext, T> callback) where T : class, IDocument;
        void IterateRegularDocuments<T>(DocumentIterationContext context, Action<DocumentIterationContext, T> callback) where T : class, IDocument;
    }

    /// <summary>A workspace of tiles.</summary>
    public interface ITilesWorkspace : IWorkspace
    {
        /// <summary>
        /// IObservableCollection from Caliburn.Micro raises collection-change notifications, so
        /// views bound to Tiles can follow its changes.
        /// </summary>
        IObservableCollection<ITileDocument> Tiles { get; }
        /// <summary>
        /// TileScale is set directly or stepped by TileScaleInc and TileScaleDec.
        /// </summary>
        int TileScale { get; set; }
        void AddTile(ITileDocument item);
        void RemoveTile(ITileDocument item);
        void RemoveTiles();
        void TileScaleInc();
        void TileScaleDec();
    }
}
