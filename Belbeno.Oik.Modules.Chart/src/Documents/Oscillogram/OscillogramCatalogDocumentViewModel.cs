/*
 * Holds the oscillogram list shown in the catalog document and passes the user's download and open
 * requests to the owning oscillogram document. LoadCatalog asks the data API for the recording
 * days and each day's files, builds one item per file name, and replaces the list newest first
 * before notifying the owner. SetOwner must be called before LoadCatalog or either request, since
 * each goes through the owner.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.Chart.Interfaces;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Chart.Documents.Oscillogram;

[RegularDocument(FactoryId = FactoryIds.OscillogramCatalog, DocumentType = typeof(IOscillogramCatalogDocument), FactoryName = "Список осциллограмм")]
[Export(typeof(IOscillogramCatalogDocument))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class OscillogramCatalogDocumentViewModel: Document, IOscillogramCatalogDocument
{
    private readonly IOikDataApi _api;
    public IObservableCollection<OscillogramItem> Oscillograms { get; } = new BindableCollection<OscillogramItem>();
    private IOscillogramDocument _owner;

    [ImportingConstructor]
    public OscillogramCatalogDocumentViewModel(IOikDataApi api)
    {
        _api = api;
        DisplayName = "Каталог осциллограмм";
    }

    public void SetOwner(IOscillogramDocument owner)
    {
        _owner = owner;
    }

    public async Task LoadCatalog()
    {
        var catalog = new List<OscillogramItem>();
        var dirNames = await _api.GetComtradeDays(PreferApi.None);
        foreach (var dirName in dirNames ?? [])
        {
            // Days are queried one after another, each awaited before the next; a null answer for
            // days or files counts as empty.
            var fileNames = await _api.GetComtradeFilesByDay(dirName, PreferApi.None);
            foreach (var fileName in fileNames ?? [])
            {
                try
                {
                    // File names the OscillogramItem constructor rejects are logged to the console
                    // and left out.
                    catalog.Add(new OscillogramItem(fileName));
                }
                catch (Exception)
                {
                    Console.WriteLine("Ошибка имени файла осциллограммы: " + fileName);
                }
            }
        }
        // The bound list is cleared only after every request has finished, so it keeps its old
        // content while the catalog loads.
        Oscillograms.Clear();
        Oscillograms.AddRange(catalog.OrderByDescending(o => o.Time));
        _owner.OnCatalogLoaded();
    }

    /// <summary>
    /// Declared async void so it can be bound as a view action; callers cannot await it.
    /// </summary>
    public async void DownloadOscillogram(OscillogramItem oscillogram)
    {
        await _owner.DownloadOscillogram(oscillogram);
    }

    public async void OpenOscillogram(OscillogramItem oscillogram)
    {
        await _owner.OpenOscillogram(oscillogram);
    }
}
