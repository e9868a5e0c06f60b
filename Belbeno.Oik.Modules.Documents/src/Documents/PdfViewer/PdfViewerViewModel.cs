/*
 * Shows one PDF document. When the document id changes, the DTO is fetched by Guid through
 * DocumentHelper and its bytes are wrapped in a MemoryStream exposed as PdfSource, while IsBusy
 * and LoadErrorMessage follow the load. Command descriptors come from the view's viewer element on
 * view load. The side screen carries a catalog panel that can be toggled. Export writes the
 * stream's bytes to a chosen file, and the stream is disposed on release.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.UiServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Documents.Interfaces;
using Telerik.Windows.Documents.Commands.Descriptors;

namespace Belbeno.Oik.Modules.Documents.Documents.PdfViewer;

/// <summary>
/// NonShared export: each opened PDF gets its own view model and stream.
/// </summary>
[Export(typeof(IPdfViewer))]
[PartCreationPolicy(CreationPolicy.NonShared)]
internal sealed class PdfViewerViewModel : Document, IPdfViewer
{
    #region Private fields
    private MemoryStream myPdfSource;
    private CommandDescriptors myCommandDescriptors;
    private readonly IInfrastructure _infr;
    private bool myIsBusy;
    private string myLoadErrorMessage;
    private readonly SideScreenItem _catalogScreen;
    #endregion

    #region Public properties
    public SideScreen SideScreen { get; }

    public MemoryStream PdfSource
    {
        get => myPdfSource;
        private set
        {
            // MemoryStream keeps reference equality, so only a different instance raises
            // notifications.
            if (Equals(myPdfSource, value))
                return;
            myPdfSource = value;
            // IsContainerVisible is derived from PdfSource, so it is notified whenever the stream
            // changes.
            OnPropertyChanged(() => IsContainerVisible);
            OnPropertyChanged(() => PdfSource);
        }
    }

    public CommandDescriptors PdfCommandDescriptors
    {
        get => myCommandDescriptors;
        private set
        {
            if (Equals(myCommandDescriptors, value))
                return;
            myCommandDescriptors = value;
            OnPropertyChanged(() => PdfCommandDescriptors);
        }
    }

    public bool IsBusy
    {
        get => myIsBusy;
        set
        {
            if (myIsBusy == value)
                return;
            myIsBusy = value;
            OnPropertyChanged(() => IsBusy);
        }
    }

    public string LoadErrorMessage
    {
        get => myLoadErrorMessage;
        set
        {
            if (string.Equals(myLoadErrorMessage, value, StringComparison.Ordinal))
                return;
            myLoadErrorMessage = value;
            OnPropertyChanged(() => LoadErrorMessage);
        }
    }

    public bool IsContainerVisible => PdfSource != null;
    public bool IsPrintAvailable => _infr.IsPrintAvailable;
    #endregion

    [ImportingConstructor]
    public PdfViewerViewModel(IInfrastructure infr)
    {
        _infr = infr;
        SideScreen = new SideScreen { Parent = this };
        // The returned item is kept so ToggleCatalog can pass the same item back to TogglePanel.
        _catalogScreen = SideScreen.AddItem(VarKeys.DocumentsSideCatalog);
        DisplayName = "PDF";
    }

    #region Kernel overrides
    protected override void OnViewLoaded(object view)
    {
        base.OnViewLoaded(view);
        // Stays null when the view is not a PdfViewerView.
        PdfCommandDescriptors = (view as PdfViewerView)?.PdfViewerElement.CommandDescriptors;
    }

    protected override async Task<bool> CanChangeDocIdAsync(VarKey newId, object documentContext)
    {
        // State is reset before validation, so the previous document disappears and an old error
        // is cleared even when this load fails.
        IsBusy = true;
        LoadErrorMessage = null;
        PdfSource = null;

        // Only Guid keys are accepted; any other key type or a null key returns false with an
        // error message.
        if (newId is not { Type: VarKeyType.Guid })
        {
            IsBusy = false;
            LoadErrorMessage = "Ошибка: некорректный идентификатор документа";
            return false;
        }

        DocumentPdfDto dto;
        try
        {
            dto = await DocumentHelper.Create(DocumentType.Pdf)
                                      .GetDto<DocumentPdfDto>(newId.GuidValue);
        }
        catch (Exception exc)
        {
            // IsBusy is cleared on each return path, so the busy indicator never sticks after a
            // failure.
            IsBusy = false;
            LoadErrorMessage = exc.Message;
            return false;
        }

        // The document name becomes the tab title and later the default export file name.
        DisplayName = dto.Name;
        PdfSource = new MemoryStream(dto.Content);
        IsBusy = false;
        // Raised only after the content and busy state are set, so listeners see a finished load.
        ContentLoadedEvent.RaiseOnUIThread();
        return true;
    }
    #endregion

    public void ToggleCatalog()
    {
        SideScreen.TogglePanel(_catalogScreen);
    }

    public void ExportToPdf()
    {
        // A cancelled dialog returns silently without a toast.
        if (!_infr.TryGetSaveFileName("pdf", "PDF|*.pdf", DisplayName, out var filename))
            return;
        try
        {
            // ToArray copies the whole buffer whatever the stream position is, so the file gets
            // the full document.
            File.WriteAllBytes(filename, PdfSource.ToArray());
            ShowToast("Экспорт выполнен в файл " + filename);
        }
        catch (Exception exc)
        {
            ShowToastError("Ошибка экспорта: " + exc.Message);
        }
    }

    #region Protected methods
    protected override void ReleaseManagedResources()
    {
        // Disposes whichever stream is current when the document is released.
        PdfSource?.Dispose();
        base.ReleaseManagedResources();
    }

    public override void ApplyNormalDialogSize()
    {
        SetDefaultOverviewSize();
    }

    protected override ICustomTools CreateToolsForExportToWorkspaceBar()
    {
        return new PdfViewerTools(this);
    }
    #endregion
}
