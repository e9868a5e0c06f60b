/*
 * Placards tab of the scheme tools: a view model that lists the placards of one scheme element and
 * runs placard actions on it. It is exported under ISchemePlacards with a non-shared creation
 * policy, so every import gets its own instance. SetOwner should run first, because it stores the
 * scheme document and passes it to the placard service. SetInput then fixes the element and its
 * Tob, retitles the tab and refills Placards. The add, history, edit and delete commands hand Tob,
 * Element or the chosen placard to the service, while MovePlacard asks the owner to start moving
 * the placard and then closes this dialog.
 */
using System.ComponentModel.Composition;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Modules.Scheme.Services;
using Belbeno.Oik.Tm.Interfaces;
using AppBase = AppBaseNs.ShellServices.Document;
using SchemePlacard = Belbeno.Oik.Modules.Scheme.SchemeModel.ElementPlacard;
using SchemeElement = Belbeno.Oik.Modules.Scheme.SchemeModel.Element;

namespace Belbeno.Oik.Modules.Scheme.Documents.Scheme;

/// <summary>
/// Вкладка "Плакаты и значки" в инструментах
/// </summary>
[Export(typeof(ISchemePlacards))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class SchemePlacardsViewModel : AppBase, ISchemePlacards
{
    #region fields

    /// <summary>
    /// Сервис плакатов и значков на мнемосхемах
    /// </summary>
    private readonly SchemePlacardsService _schemePlacardsService;
    /// <summary>
    /// Null until SetOwner runs, and MovePlacard dereferences it, so SetOwner must come before any
    /// move.
    /// </summary>
    private ISchemeDocument _owner = null!;
    private SchemeElement? _element;
    private Tob? _tob;

    #endregion

    #region construction and destruction

    /// <inheritdoc />
    [ImportingConstructor]
    public SchemePlacardsViewModel(SchemePlacardsService schemePlacardsService)
    {
        _schemePlacardsService = schemePlacardsService;
        // This is the title before any input; SetInput replaces it with one that ends in the Tob
        // display name.
        DisplayName = $"Плакаты и значки";
    }

    #endregion

    #region public functions

    /// <inheritdoc />
    public ISchemePlacards SetOwner(ISchemeDocument owner)
    {
        _owner = owner;
        // The service gets the same owner, so its add, edit and delete actions work on this
        // document.
        _schemePlacardsService.SetOwner(owner);
        return this;
    }

    /// <inheritdoc />
    public ISchemePlacards SetInput(SchemeElement element, Tob tob)
    {
        Element = element;
        Tob = tob;
        DisplayName = $"Плакаты и значки {Tob.GetDisplayName()}";
        // Clearing before AddRange makes the list hold only this element's placards, so a second
        // SetInput replaces the list instead of appending to it. The items are copied once, so
        // later changes to element.Placards show up only after SetInput runs again.
        Placards.Clear();
        Placards.AddRange(element.Placards);
        return this;
    }

    #endregion

    #region commands functions

    /// <summary>
    /// Добавить плакат
    /// </summary>
    public async void AddPlacard()
    {
        // Both Tob and Element are still null if SetInput has not run yet.
        await _schemePlacardsService.AddPlacard(Tob, Element);
    }

    /// <summary>
    /// Перейти в историю плакатов
    /// </summary>
    public async void OpenHistory()
    {
        await _schemePlacardsService.OpenPlacardsHistory(Tob!);
    }

    /// <summary>
    /// Перетащить плакат
    /// </summary>
    /// <param name="elementPlacard">Плакат</param>
    public void MovePlacard(SchemePlacard elementPlacard)
    {
        _owner!.StartMovingPlacard(elementPlacard);
        // The move is handed to the owner first, and the dialog then closes with result true.
        TryClose(true);
    }

    /// <summary>
    /// Изменить плакат
    /// </summary>
    /// <param name="elementPlacard">Плакат</param>
    public async void EditPlacard(SchemePlacard elementPlacard)
    {
        await _schemePlacardsService.UpdatePlacard(elementPlacard.Placard, Tob!);
    }

    /// <summary>
    /// Удалить плакат
    /// </summary>
    /// <param name="elementPlacard">Плакат</param>
    public async void RemovePlacard(SchemePlacard elementPlacard)
    {
        await _schemePlacardsService.DeletePlacard(elementPlacard.Placard!, Tob!);
    }

    #endregion

    #region public and private fields, properties, indexer

    /// <inheritdoc />
    public override DialogOptions GetDialogOptions()
    {
        return SchemeDialogOptions.Default;
    }

    /// <inheritdoc />
    public SchemeElement? Element
    {
        get => _element;
        private set
        {
            // Setting the same element again does nothing, so no extra PropertyChanged is raised.
            if (Equals(_element, value))
            {
                return;
            }
            _element = value;
            OnPropertyChanged(nameof(Element));
        }
    }


    /// <inheritdoc />
    public Tob? Tob
    {
        get => _tob;
        private set
        {
            if (Equals(_tob, value))
            {
                return;
            }
            _tob = value;
            OnPropertyChanged(nameof(Tob));
        }
    }

    /// <inheritdoc /> 
    public IObservableCollection<SchemePlacard> Placards { get; } = new BindableCollection<SchemePlacard>();

    #endregion
}
