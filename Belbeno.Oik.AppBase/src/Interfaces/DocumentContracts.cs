/*
 * Gives each app-base document, dialog and reference section an interface of its own that other
 * code can ask for by type. Plain documents derive from IDocument, dialogs from IDialogDocument,
 * reference sections from IReferenceSection and the numbered prompt dialogs from
 * IPromptStringsBaseDialog. Only the widget editor and the var-key selector add members; the rest
 * are markers.
 */
namespace AppBaseNs.Interfaces
{
    // The contracts the documents of the app base export and the shell opens them by
    // (RegularDocument/SingletonDocument/PopupDocument/SideDocument DocumentType = typeof(...)).

    public interface IAboutDocument : IDocument { }

    public interface IBarsManagerDocument : IDocument { }

    public interface IBookmarkListDocument : IDocument { }

    public interface IBookmarkManagerDocument : IDocument { }

    public interface IMainMenuDocument : IDocument { }

    public interface IQuickTmTagListDocument : IDocument { }

    public interface IReferenceDataDocument : IDocument { }

    public interface ISearchDocument : IDocument { }

    public interface IStartPageDocument : IDocument { }

    public interface IEmptyPageDocument : IDocument { }

    public interface ICustomPageDocument : IDocument { }

    public interface IWhatsNewDocument : IDocument { }

    public interface IUiProfilesManagerDocument : IDocument { }

    public interface IExtraWindowListDocument : IDocument { }

    public interface IWorkspaceSettingsDocument : IDocument { }

    public interface IModelTopologyTraceDocument : IDocument { }

    public interface IGraphicPlanListDocument : IDocument { }

    public interface IWidgetEditorDocument : IDocument
    {
        /// <summary>
        /// Points the editor at one widget; role is the same DocumentRole that
        /// IWidget.TryGenerateEditorModel and IInfrastructure.ShowWidgetSettings take.
        /// </summary>
        void SetTarget(IWidget widget, DocumentRole role);
    }

    public interface IBarsTemplateListDocument : IDocument { }

    /// <summary>
    /// These three are separate types from IStartPageDocument, IEmptyPageDocument and
    /// ICustomPageDocument and do not derive from them, so asking for one never finds a document
    /// that implements only the other.
    /// </summary>
    public interface IStartPage : IDocument { }

    public interface IEmptyPage : IDocument { }

    public interface ICustomPage : IDocument { }

    public interface IWidgetList4BarDocument : IDocument { }

    public interface IWidgetList4CanvasDocument : IDocument { }

    /// <summary>
    /// From here to IPlanEditorDocument each contract is a dialog, closed with DoOk or DoCancel.
    /// </summary>
    public interface IAppSettingsDialog : IDialogDocument { }

    public interface IUserSettingsDialog : IDialogDocument { }

    public interface IProcessDialog : IDialogDocument { }

    public interface IBookmarkEditorDocument : IDialogDocument { }

    public interface IPageEditorDocument : IDialogDocument { }

    public interface ITmaEditorDocument : IDialogDocument { }

    public interface IPlanEditorDocument : IDialogDocument { }

    public interface IReferenceEventTags : IReferenceSection { }

    public interface IReferenceGraphicPlans : IReferenceSection { }

    public interface IReferencePlacardTypes : IReferenceSection { }

    public interface IReferenceSchemeCustomizations : IReferenceSection { }

    public interface IReferenceSounds : IReferenceSection { }

    /// <summary>
    /// The three prompt dialogs differ only by type; what they share comes from
    /// IPromptStringsBaseDialog.
    /// </summary>
    public interface IPromptStrings2Dialog : IPromptStringsBaseDialog { }

    public interface IPromptStrings3Dialog : IPromptStringsBaseDialog { }

    public interface IPromptStrings4Dialog : IPromptStringsBaseDialog { }

    public interface ISelectVarKeyDialog : IDialogDocument
    {
        DataPresentation.VarKeyPresentation CurrentItem { get; }
        /// <summary>
        /// Returns the dialog contract, so options can be set in the same expression that creates
        /// or shows the dialog.
        /// </summary>
        ISelectVarKeyDialog SetOptions(SelectVarKeyOptions options);
    }
}

namespace AppBaseNs.Interfaces
{
    /// <summary>The widget editor side document (WidgetEditorVm).</summary>
    public interface IWidgetEditor : IWidgetEditorDocument
    {
    }

    /// <summary>The list of server-side bar templates in the bars manager.</summary>
    public interface IBarsTemplateList : IDocument
    {
    }
}
