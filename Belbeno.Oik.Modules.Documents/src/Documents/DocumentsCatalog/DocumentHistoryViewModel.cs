/*
 * Shows the change log of one document in a dialog. SetInput stores the document, puts its name
 * into the title and starts an asynchronous load that refills LogItems from the database service.
 * A failed load is logged rather than thrown, so the dialog just stays empty.
 */
using System;
using System.ComponentModel.Composition;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Documents.Interfaces;
using Belbeno.Oik.Modules.Documents.Models;

namespace Belbeno.Oik.Modules.Documents.Documents.DocumentsCatalog;

[Export(typeof(IDocumentHistory)), PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class DocumentHistoryViewModel : Document, IDocumentHistory
{
    private readonly DbService _dbService;

    public override DialogOptions GetDialogOptions()
    {
        return new DialogOptions(DialogHeaderType.Window, false)
        {
            CloseWhenClickOutside = true,
        };
    }

    private DocumentEntity document1;
    private DocumentEntity Document1
    {
        get => document1;
        set => Set(ref document1, value, nameof(Document1));
    }

    public IObservableCollection<UserActionDocumentLogDto> LogItems { get; } = new BindableCollection<UserActionDocumentLogDto>();

    [ImportingConstructor]
    public DocumentHistoryViewModel(DbService dbService)
    {
        _dbService = dbService;
        DisplayName = "История изменений документа";
    }

    /// <summary>
    /// Returns the same instance so a caller can chain opening the dialog. Because Name is read
    /// here, a null document throws before any loading starts.
    /// </summary>
    IDocumentHistory IDocumentHistory.SetInput(DocumentEntity document)
    {
        Document1 = document;
        DisplayName = "История изменений документа " + Document1.Name;
        Update();
        return this;
    }

    private async void Update()
    {
        // Clearing before the await keeps the list empty while the query runs, and leaves it empty
        // if the query fails.
        LogItems.Clear();
        try
        {
            // With no document set, the log is requested for Guid.Empty.
            LogItems.AddRange(await _dbService.GetDocumentLog(Document1?.Id ?? Guid.Empty));
        }
        catch (Exception ex)
        {
            LogManager.GetLog(typeof(DocumentHistoryViewModel)).Error(ex);
        }
    }
}
