/*
 * Lists the placards of one element and forwards add, edit, delete and history actions to
 * SchemePlacardsService. SetOwner should run first: it keeps the owner for MovePlacard and passes
 * it to the service. SetInput then stores the element and Tob, puts the Tob's display name into
 * the title, and replaces the contents of Placards with the element's current placards. The action
 * handlers pass the stored Tob and element, so they act on whatever the last SetInput supplied.
 */
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;

using Caliburn.Micro;

using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Modules.Scheme.SchemeModel;
using Belbeno.Oik.Modules.Scheme.Services;
using Belbeno.Oik.Tm.Interfaces;

using System.ComponentModel.Composition;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemePlacards;

[RegularDocument(FactoryId = 110, DocumentType = typeof(ISchemePlacardsDocument), FactoryName = "Плакаты и значки")]
[Export(typeof(ISchemePlacardsDocument))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class SchemePlacardsDocumentViewModel : Document, ISchemePlacardsDocument
{
    private readonly SchemePlacardsService _schemePlacardsService;
    /// <summary>
    /// Stays unassigned until SetOwner runs; MovePlacard calls into it.
    /// </summary>
    private ISchemeDocument _owner;
    private Element? _element;
    private Tob? _tob;

    public override DialogOptions GetDialogOptions() => SchemeDialogOptions.Default;

    public Element? Element
    {
        get => _element;
        private set
        {
            if (Equals(_element, value))
                return;

            _element = value;
            OnPropertyChanged();
        }
    }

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

    public IObservableCollection<ElementPlacard> Placards { get; } = new BindableCollection<ElementPlacard>();

    [ImportingConstructor]
    public SchemePlacardsDocumentViewModel(SchemePlacardsService schemePlacardsService)
    {
        _schemePlacardsService = schemePlacardsService;
        DisplayName = "Плакаты и значки";
    }

    public ISchemePlacardsDocument SetOwner(ISchemeDocument owner)
    {
        _owner = owner;
        _schemePlacardsService.SetOwner(owner);

        return this;
    }

    public ISchemePlacardsDocument SetInput(Element? element, Tob tob)
    {
        Element = element;
        Tob = tob;

        DisplayName = $"Плакаты и значки {Tob.GetDisplayName()}";

        // Clearing first keeps a repeated SetInput from appending a second copy of the placards.
        Placards.Clear();
        Placards.AddRange(element.Placards);

        return this;
    }

    /// <summary>
    /// These handlers are async void so view bindings can call them directly; an exception from the
    /// awaited service call is not caught here.
    /// </summary>
    public async void AddPlacard() => await _schemePlacardsService.AddPlacard(Tob, Element);
    public async void OpenHistory() => await _schemePlacardsService.OpenPlacardsHistory(Tob);

    public void MovePlacard(ElementPlacard elementPlacard)
    {
        // The owner document takes over the placard, then this document closes with a positive
        // result.
        _owner.StartMovingPlacard(elementPlacard);
        TryClose(true);
    }

    public async void EditPlacard(ElementPlacard elementPlacard) => await _schemePlacardsService.UpdatePlacard(elementPlacard.Placard, Tob);
    public async void RemovePlacard(ElementPlacard elementPlacard) => await _schemePlacardsService.DeletePlacard(elementPlacard.Placard, Tob);
}
