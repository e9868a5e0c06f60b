/*
 * Marker interfaces with no members of their own. Each ties one document or dialog of the module
 * to its own contract type, so an export and a request for that document meet on the same type.
 */
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Documents.Interfaces
{
    // The contracts the documents module's documents and dialogs export and the shell opens them by
    // (RegularDocument/SingletonDocument DocumentType = typeof(...), MakeDocumentByIoC<...>).

    public interface IDocumentsCatalogDocument : IDocument { }

    public interface IDocumentsManager : IDocument { }

    public interface IDocumentsSideCatalog : IDocument { }

    public interface IDocumentsSideCatalogDocument : IDocument { }

    public interface IPdfViewer : IDocument { }

    public interface IReport : IDocument { }

    public interface IReportDocument : IDocument { }

    /// <summary>
    /// IWebDashboard and IWebDashboardDocument are distinct types, so a part exported under one is
    /// not found by asking for the other.
    /// </summary>
    public interface IWebDashboard : IDocument { }

    public interface IWebDashboardDocument : IDocument { }

    public interface IWordDashboardDocument : IDocument { }

    public interface ISwitchFormDocument : IDocument { }

    public interface IFrequencyControlDocument : IDocument { }

    public interface IOperj : IDocument { }

    public interface IOperjTemplateEditor : IDocument { }

    public interface IOperjParameterEditor : IDocument { }

    public interface IOperjRecordAudit : IDocument { }

    public interface IOperjRecordComments : IDocument { }

    /// <summary>
    /// Of this set, ITagEditor alone derives from IEditorDocument rather than IDocument.
    /// </summary>
    public interface ITagEditor : IEditorDocument { }

    public interface IExcelDashboardScriptEditorKnownFunctions : IDocument { }

    public interface IExcelDashboardScriptEditorKnownProperties : IDocument { }

    public interface IExcelDashboardScriptEditorKnownTmFlags : IDocument { }
}
