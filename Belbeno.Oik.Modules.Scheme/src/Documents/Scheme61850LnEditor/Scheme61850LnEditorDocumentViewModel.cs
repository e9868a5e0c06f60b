/*
 * View model for viewing and editing the IEC 61850 logical node bound to a scheme element, and the
 * telemetry addresses bound to that node's data attributes. Call SetOwner first, because it
 * supplies the owner and the modal service, then SetElement, which maps the element to a DTO and
 * runs Update. Update loads the node, rebuilds a single-branch tree path to it and reloads its
 * data attributes. The editing actions write through DbService and then mostly call Update to
 * refresh, toggling IsBusy around each database call.
 */
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using AutoMapper;
using Caliburn.Micro;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.SchemeModel;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Documents.Scheme61850LnEditor;

/// <summary>
/// Non-shared creation policy means MEF hands out a new instance per request, so SetOwner and SetElement
/// affect only this document.
/// </summary>
[RegularDocument(FactoryId = FactoryIds.Scheme61850LnEditor, DocumentType = typeof(IScheme61850LnEditorDocument), FactoryName = "Привязка МЭК-61850 к данным ОИК")]
[Export(typeof(IScheme61850LnEditorDocument))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class Scheme61850LnEditorDocumentViewModel : Document, IScheme61850LnEditorDocument
{
    private readonly IInfrastructure _infr;
    private ISchemeDocument _owner;
    /// <summary>
    /// Taken from the owner in SetOwner; the confirm and prompt actions depend on it.
    /// </summary>
    private IModalService _modalService;
    private bool _isBusy;
    /// <summary>
    /// SetElement fills ElementDto, not this property.
    /// </summary>
    private Element _element;
    private SchemeElementDto _elementDto;
    private Iec61850Ln _ln;

    public bool IsBusy
    {
        get => _isBusy;
        set
        {
            if (_isBusy == value) return;
            _isBusy = value;
            NotifyOfPropertyChange();
        }
    }

    public Element Element
    {
        get => _element;
        set
        {
            if (Equals(_element, value)) return;
            _element = value;
            NotifyOfPropertyChange();
        }
    }

    public SchemeElementDto ElementDto
    {
        get => _elementDto;
        set
        {
            if (Equals(_elementDto, value)) return;
            _elementDto = value;
            NotifyOfPropertyChange();
        }
    }

    public Iec61850Ln Ln
    {
        get => _ln;
        set
        {
            if (Equals(_ln, value)) return;
            _ln = value;
            NotifyOfPropertyChange();
        }
    }

    public IObservableCollection<Iec61850Node> LnPath { get; }
    public IObservableCollection<Iec61850LnDataAttribute> LnDataAttributes { get; }

    /// <summary>
    /// Both fall back to 0 and an empty string while no owner is set.
    /// </summary>
    public int SchemeId => _owner?.SchemeId ?? 0;
    public string SchemeTitle => _owner?.DocumentName ?? string.Empty;

    [ImportingConstructor]
    public Scheme61850LnEditorDocumentViewModel(IInfrastructure infr)
    {
        _infr = infr;
        DisplayName = "LN не задан";
        LnPath = new BindableCollection<Iec61850Node>();
        LnDataAttributes = new BindableCollection<Iec61850LnDataAttribute>();
    }

    public void SetOwner(ISchemeDocument owner)
    {
        _owner = owner;
        _modalService = _owner?.GetRelevantModalService();
    }

    public void SetElement(Element element)
    {
        // The element goes through the AutoMapper map into SchemeElementDto, which is the form the
        // database queries take; Update is started and not awaited.
        ElementDto = _infr.Mapper.Map<SchemeElementDto>(element);
        Update();
    }

    /// <summary>
    /// Loads the node for the current ElementDto, titles the document with its name or a
    /// placeholder, then rebuilds the path and the attributes. IsBusy drops to false between the
    /// node query and the attribute query, which sets it again.
    /// </summary>
    public async void Update()
    {
        IsBusy = true;
        Ln = await _infr.DbService.GetIec61850LnForElement(ElementDto);
        DisplayName = Ln != null ? Ln.Name : "LN не задан";
        IsBusy = false;

        UpdateLnPath();
        await UpdateLnDataAttributes();
    }

    private void UpdateLnPath()
    {
        LnPath.Clear();
        if (Ln == null) return;
        // The path always holds one root node; see CreateLnPath.
        LnPath.Add(CreateLnPath(Ln));
    }

    private async Task UpdateLnDataAttributes()
    {
        IsBusy = true;
        // Queries the attributes of the node Update just loaded. The old items are cleared only
        // after the query returns, so they stay visible while it runs.
        var daList = await _infr.DbService.GetIec61850LnDataAttributes(Ln);
        IsBusy = false;
        LnDataAttributes.Clear();
        LnDataAttributes.AddRange(daList);
    }

    public async void ChangeLnBinding()
    {
        IsBusy = true;
        // The user picks a bay for the element's scheme; a null selection ends the action with
        // nothing changed.
        var selectedBay = await _infr.DbService.SelectIec61850Bay(ElementDto.Scheme);
        IsBusy = false;
        if (selectedBay == null) return;

        IsBusy = true;
        // Adds only this element to the chosen bay. A positive count means the binding changed and
        // the document reloads; zero shows an error toast.
        var changed = await _infr.DbService.AddElementsToIec61850Bay(SchemeId, selectedBay, [ElementDto]);
        IsBusy = false;

        if (changed > 0)
        {
            _owner.ShowToast("Привязка элемента изменена");
            Update();
        }
        else _owner.ShowToastError("Привязка не была изменена");
    }

    public async void RemoveLnBinding()
    {
        // Removal happens only after the user confirms in the owner's modal service.
        var result = await _modalService.ConfirmAsync("Подтвердите удаление привязки элемента", "Удалить привязку");
        if (!result) return;
        await _infr.DbService.RemoveIec61850LnInstance(Ln);
        _owner.ShowToast("Привязка элемента удалена");
        Update();
    }

    public async void AddLnDataAttributeBinding(Iec61850LnDataAttribute da)
    {
        var tmAddrString = string.Empty;
        // The prompt callback captures the entered text into tmAddrString; a false result ends the
        // action without changes.
        var result = await _modalService.TryPromptAsync(value =>
        {
            tmAddrString = value;
        }, "Укажите адрес", "Указать адрес");
        if (!result) return;
        // The text must parse as a TmAddr; otherwise an error toast is shown and nothing is
        // stored.
        if (!TmAddr.TryParse(tmAddrString, out var tmAddr))
        {
            _owner.ShowToastError("Некорректный адрес");
            return;
        }
        
        await _infr.DbService.AddIec61850LnDataAttributeBinding(da, tmAddr);
    }
    
    public async void RemoveLnDataAttributeBinding(Iec61850LnDataAttribute da)
    {
        var result = await _modalService.ConfirmAsync("Подтвердите удаление привязки адреса", "Удалить привязку");
        if (!result) return;
        await _infr.DbService.RemoveIec61850LnDataAttributeBinding(da);
        Update();
    }

    /// <summary>
    /// Builds one chain from substation down to the node for the tree view. Without BayId the node
    /// sits directly under its substation, with no voltage or bay level. With BayId the chain is
    /// substation, voltage, bay, node, and each level gets parent ids copied from the node. For
    /// example, SubstationId 5, VoltageId 2 and BayId 7 give Substation 5 &gt; Voltage 2 &gt; Bay 7
    /// &gt; node.
    /// </summary>
    private static Iec61850Node CreateLnPath(Iec61850Ln ln)
    {
        if (ln.BayId == null)
        {
            return new Iec61850Substation
            {
                Id = ln.SubstationId,
                Children = new BindableCollection<Iec61850Node>
                {
                    ln
                }
            };
        }

        return new Iec61850Substation
        {
            Id = ln.SubstationId,
            Children = new BindableCollection<Iec61850Node>
            {
                new Iec61850Voltage
                {
                    SubstationId = ln.SubstationId,
                    Id = ln.VoltageId,
                    Children = new BindableCollection<Iec61850Node>
                    {
                        new Iec61850Bay
                        {
                            SubstationId = ln.SubstationId,
                            VoltageId = ln.VoltageId,
                            Id = ln.BayId,
                            Children = new BindableCollection<Iec61850Node>
                            {
                                ln
                            }
                        }
                    }
                }
            }
        };
    }
}
