/*
 * Shows the placard action log for one Tob, loaded through DbService. SetInput stores the Tob,
 * puts its display name into the title and starts Update without awaiting it, so the method
 * returns before the log is filled. Update clears LogItems, then adds the results of the query for
 * that Tob.
 */
using AppBaseNs;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;

using Caliburn.Micro;

using Belbeno.Oik.Modules.Scheme.Documents.SchemePlacards;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Tm.Interfaces;

using System;
using System.ComponentModel.Composition;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemePlacardsHistory;

[RegularDocument(FactoryId = 116, DocumentType = typeof(ISchemePlacardsHistoryDocument), FactoryName = "История плакатов и значков")]
[Export(typeof(ISchemePlacardsHistoryDocument))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class SchemePlacardsHistoryDocumentViewModel : Document, ISchemePlacardsHistoryDocument
{
    private readonly DbService _dbService;
    private Tob? _tob;
    
    public override DialogOptions GetDialogOptions() => SchemeDialogOptions.Default;

    public Tob? Tob
    {
        get => _tob;
        private set
        {
            if (Equals(_tob, value))
                return;

            _tob = value;
            OnPropertyChanged();
        }
    }

    public IObservableCollection<UserActionEquipmentLogDto> LogItems { get; } = new BindableCollection<UserActionEquipmentLogDto>();

    [ImportingConstructor]
    public SchemePlacardsHistoryDocumentViewModel(DbService dbService)
    {
        _dbService = dbService;
        
        DisplayName = "История плакатов и значков";
    }

    public ISchemePlacardsHistoryDocument SetInput(Tob? tob, Guid? highlightPlacardId = null)
    {
        Tob = tob;
        DisplayName = $"История плакатов и значков {Tob.GetDisplayName()}";

        Update();
        
        return this;
    }

    private async void Update()
    {
        // Clearing before the query means a repeated SetInput drops the previous entries even when
        // the new query fails.
        LogItems.Clear();
        try
        {
            LogItems.AddRange(await _dbService.GetPlacardsLogForElement(Tob));
        }
        catch (Exception)
        {
            // The log stays empty when the query cannot be completed.
        }
    }
}
