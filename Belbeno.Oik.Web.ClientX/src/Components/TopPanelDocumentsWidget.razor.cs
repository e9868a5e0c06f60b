/*
 * Shows a button for each document in the top panel configuration whose type is not None, with an
 * icon name chosen by document type. A right-click goes through OnContextMenu to OpenContextMenu.
 * That method refills the shared _contextMenuItems list for the clicked document before showing
 * the Telerik menu, so the menu describes the last document clicked. HandleContextMenuCommand runs
 * the chosen item's command with its document as parameter. The three commands open that document
 * through the navigation service: in this tab, in a new tab or in the overview.
 */
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Models.Documents;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.ClientX.Util;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Web.ClientX.Components;

/// <summary>
/// Вывод иконок документов на верхней панели.
/// </summary>
[Authorize]
public partial class TopPanelDocumentsWidget
{
    #region -- Fields ------------------------------------------------------------------------------

    /// <summary>
    /// Список документов, для которых нужно отображать иконки.
    /// </summary>
    private readonly List<DocumentEntity> _documents = new();
    /// <summary>
    /// Items of the one context menu that all document buttons share; the list is refilled each
    /// time the menu opens.
    /// </summary>
    private readonly List<ContextMenuItem> _contextMenuItems = new();

    private TelerikContextMenu<ContextMenuItem>? _contextMenu;

    #endregion

    #region -- Properties --------------------------------------------------------------------------

    [Inject]
    private IInfrastructure Infrastructure { get; set; } = null!;

    [Inject]
    private INavService NavService { get; set; } = null!;

    #endregion

    #region -- Base Members ------------------------------------------------------------------------

    /// <inheritdoc />
    protected override void OnInitialized()
    {
        // Documents of type None get no button, and the list is filled once when the component
        // initializes.
        _documents.AddRange(Infrastructure.TopPanelConfig.Documents.Where(d => d.DocType != DocumentType.None));
    }

    #endregion

    /// <summary>
    /// Types not listed here, None among them, give an empty icon name.
    /// </summary>
    private string GetIcon(DocumentType docType) => docType switch
    {
        DocumentType.Scheme => "HalfWidgetScheme",
        DocumentType.Svg => "HalfWidgetSvg",
        DocumentType.Report => "HalfWidgetReport",
        DocumentType.Pdf => "HalfWidgetPdf",
        DocumentType.ExcelDashboard => "HalfWidgetExcelDashboard",
        _ => string.Empty
    };

    #region -- Context menu ------------------------------------------------------------------------

    /// <summary>
    /// Обработчик контекстного меню для кнопки документа.
    /// </summary>
    /// <param name="e">Аргументы.</param>
    /// <param name="document">Документ, к которому привязан элемент контекстного меню.</param>
    private void OnContextMenu(MouseEventArgs e, DocumentEntity document)
    {
        // Mouse coordinates arrive as double and are narrowed to float for the menu position.
        OpenContextMenu((float)e.ClientX, (float)e.ClientY, document);
    }

    private void OpenContextMenu(float menuX, float menuY, DocumentEntity document)
    {
        BuildContextMenuForDocument(document);

        // The menu opens 16 pixels right of and below the cursor, so a click at (200, 100) shows
        // it at (216, 116); if the menu reference is not yet set, nothing is shown.
        _contextMenu?.ShowAsync(menuX + 16, menuY + 16);
    }

    private void BuildContextMenuForDocument(DocumentEntity document)
    {
        // Clearing first keeps items built for a previously clicked document out of this menu.
        _contextMenuItems.Clear();

        // Each item pairs a command with the document as its parameter and a localized caption,
        // which joins the "open" text and the target with a space.
        _contextMenuItems.Add(ContextMenuItem.Create(
            OpenDocumentInThisTabCommand,
            document,
            $"{L.Button_Open} {L.Common_InThisTab}"));

        _contextMenuItems.Add(ContextMenuItem.Create(
            OpenDocumentInNewTabCommand,
            document,
            $"{L.Button_Open} {L.Common_InNewTab}"));

        _contextMenuItems.Add(ContextMenuItem.Create(
            OpenDocumentInOverviewCommand,
            document,
            $"{L.Button_Open} {L.Common_InOverview}"));
    }

    private static void HandleContextMenuCommand(ContextMenuItem item)
    {
        // Items that lack a command or a parameter are ignored, so a click on them does nothing.
        if (item != null && item.CommandWithParameter != null && item.Parameter != null)
        {
            item.CommandWithParameter(item.Parameter);
        }
    }

    private async void OpenDocumentInThisTabCommand(object parameter)
    {
        // The parameter arrives as object; anything other than a DocumentEntity is ignored, and
        // only the document Id is passed to the navigation service.
        if (parameter is DocumentEntity d)
        {
            await NavService.OpenDocumentInThisTab(d.Id);
        }
    }

    private async void OpenDocumentInNewTabCommand(object parameter)
    {
        if (parameter is DocumentEntity d)
        {
            await NavService.OpenDocumentInNewTab(d.Id);
        }
    }

    private async void OpenDocumentInOverviewCommand(object parameter)
    {
        if (parameter is DocumentEntity d)
        {
            await NavService.OpenDocumentInOverview(d.Id);
        }
    }

    #endregion
}
