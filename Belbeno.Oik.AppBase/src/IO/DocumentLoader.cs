/*
 * Turns an XML element describing a document into a live IDocumentBase. The static
 * BuildDocumentFromXElement creates a short-lived loader and disposes it afterwards. The loader
 * reads the FactoryId, DocId and ContractType attributes and asks the infrastructure for a
 * document of the given role. The document may then supply an AdapterBase that produces a context
 * object. Hooks run in a fixed order: adapter, OnLoadHook1, Customize, then TryChangeDocIdAsync.
 */
using System.Xml.Linq;
using AppBaseNs.Interfaces;
using Caliburn.Micro;
using Belbeno.Oik.Utils;

namespace AppBaseNs.IO;

public sealed class DocumentLoader : IDisposable
{
    /// <summary>
    /// Held for the loader's lifetime; stays null when the document supplies no adapter.
    /// </summary>
    private AdapterBase _adapter;

    public static IDocumentBase BuildDocumentFromXElement(XElement element, DocumentRole role)
    {
        using var loader = new DocumentLoader();
        return loader.BuildDocumentFromXElementCore(element, role);
    }


    #region Поля, свойства, конструктор

    internal IInfrastructureInternal Infr { get; }

    public XElement DocRoot { get; private set; }

    public DocumentRole Role { get; private set; }

    public IDocumentBase Document { get; private set; }

    private DocumentLoader()
    {
        Infr = IoC.Get<IInfrastructureInternal>();
    }

    #endregion


    private IDocumentBase BuildDocumentFromXElementCore(XElement element, DocumentRole role)
    {
        // A null element throws ArgumentNullException before any state is set.
        DocRoot = element ?? throw new ArgumentNullException();
        Role = role;
        VarKey factoryId = null;
        VarKey documentId = null;
        Type htmlContractType = null;
        // Attributes other than the three names are ignored; absent ones leave their variable
        // null.
        foreach (XAttribute attr in DocRoot.Attributes())
            switch (attr.Name.LocalName)
            {
                case "FactoryId":
                    factoryId = VarKey.Deserialize(attr.Value, false);
                    break;
                case "DocId":
                    documentId = VarKey.Deserialize(attr.Value, false);
                    break;
                case "ContractType":
                    // Type.GetType returns null for a name it cannot find, so an unresolvable
                    // ContractType reaches MakeDocumentForRole as null rather than failing here.
                    htmlContractType = Type.GetType(attr.Value);
                    break;
            }

        if (DebugUtils.IsJohnDebug)
            UiUtil.UiDispatcher.CheckAccess();

        var document = Infr.MakeDocumentForRole(role, factoryId, htmlContractType,
            null, null, true, true);
        // Document is set before the adapter is created, so an adapter can read Loader.Document,
        // DocRoot and Role.
        Document = document;
        object documentContext = null;
        _adapter = document.CreateLoaderAdapter(this);
        // With no adapter, documentContext stays null and only documentId can trigger the id
        // change below.
        _adapter?.Do(out documentContext);
        document.OnLoadHook1();
        document.Customize(true, DocumentCustomizationPoint.Loader, documentId, documentContext);
        // The task returned by TryChangeDocIdAsync is not awaited, so the document is returned
        // while the change may still be running.
        if (!VarKey.IsNull(documentId) || documentContext != null)
            document.TryChangeDocIdAsync(documentId, documentContext);

        return Document;
    }

    #region IDisposable support

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    ~DocumentLoader()
    {
        Dispose(false);
    }

    private void Dispose(bool disposing)
    {
        ReleaseUnmanagedResources();
    }

    private void ReleaseUnmanagedResources()
    {
    }

    #endregion

    /// <summary>
    /// Сам объект может кастомизироваться при загрузке.
    /// </summary>
    public abstract class AdapterBase
    {
        /// <summary>
        /// Subclasses reach the loader's state and infrastructure through these two fields.
        /// </summary>
        protected readonly DocumentLoader Loader;
        protected readonly IInfrastructure Infr;

        protected AdapterBase(DocumentLoader loader)
        {
            Infr = loader.Infr;
            Loader = loader;
        }

        public abstract void Do(out object documentContext);
    }
}
