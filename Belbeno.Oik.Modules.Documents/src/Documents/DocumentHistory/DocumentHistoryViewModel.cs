/*
 * Dialog view model that shows the change log of one document. A caller passes either a
 * DocumentEntity or a Doc through IDocumentHistory.SetInput, which sets the title and starts
 * Update. Update clears LogItems and refills it from DbService.GetDocumentLog for that document's
 * Id. Failures are logged and not rethrown, so the list stays empty.
 */
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Documents.Data;
using Belbeno.Oik.Modules.Documents.Interfaces;
using Belbeno.Oik.Modules.Documents.Models;
using System;
using System.ComponentModel.Composition;
using System.Windows;
using DbService = AppBaseNs.DataServices.DbService;

namespace Belbeno.Oik.Modules.Documents.Documents.DocumentHistory;

[RegularDocument(
    FactoryId = 704,
    FactoryName = "История изменений документа",
    DocumentType = typeof(IDocumentHistory)
)]
[Export(typeof(IDocumentHistory))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class DocumentHistoryViewModel : Document, IDocumentHistory
{
    private readonly DbService _dbService;
    /// <summary>
    /// Each SetInput call sets only one of these two fields, and the other keeps any earlier value.
    /// </summary>
    private DocumentEntity? _document1;
    private Doc? _document2;
    private DocumentEntity? Document1
    {
        get => _document1;
        set
        {
            if (Equals(_document1, value))
                return;
            _document1 = value;
            OnPropertyChanged(nameof(Document1));
        }
    }
    private Doc? Document2
    {
        get => _document2;
        set
        {
            if (Equals(_document2, value))
                return;
            _document2 = value;
            OnPropertyChanged(nameof(Document2));
        }
    }

    public IObservableCollection<UserActionDocumentLogDto> LogItems { get; } = new BindableCollection<UserActionDocumentLogDto>();

    [ImportingConstructor]
    public DocumentHistoryViewModel(
        DbService dbService)
    {
        _dbService = dbService;

        DisplayName = "История изменений документа";
    }

    /// <summary>
    /// The dialog has no header buttons and closes when the user clicks outside it.
    /// </summary>
    public override DialogOptions GetDialogOptions() => new(DialogHeaderType.WithoutButtons, false)
    {
        CloseWhenClickOutside = true
    };

    IDocumentHistory IDocumentHistory.SetInput(DocumentEntity document)
    {
        Document1 = document;
        DisplayName = $"История изменений документа {Document1.Name}";
        Update();
        return this;
    }
    IDocumentHistory IDocumentHistory.SetInput(Doc document)
    {
        Document2 = document;
        DisplayName = $"История изменений документа {Document2.Name}";
        Update();
        return this;
    }
    /// <summary>
    /// async void, so SetInput returns before the log arrives and LogItems fills once the query
    /// completes.
    /// </summary>
    private async void Update()
    {
        LogItems.Clear();
        try
        {
            // Document1 takes precedence over Document2, and with neither set the query uses
            // Guid.Empty.
            var newItems = await _dbService.GetDocumentLog(Document1?.Id ?? Document2?.Id ?? Guid.Empty);
            LogItems.AddRange(newItems);
        }
        catch (Exception ex)
        {
            LogManager.GetLog(typeof(DocumentHistoryViewModel)).Error(ex);
        }
    }
}
