/*
 * A view model for a document that edits the IEC 61850 substation → voltage level → bay hierarchy
 * tied to one scheme and binds scheme elements to its nodes. The owning scheme document, set
 * through SetOwner, supplies the scheme id, title, toasts, element selection and, through it, the
 * modal service. Call SetOwner before any action, because the actions dereference _owner and
 * _modalService directly. Each add or remove action first prompts or asks for confirmation, then
 * writes through DbService, and then patches the in-memory Tree by hand instead of reloading it.
 * UpdateTree is the only place that rebuilds Tree from the database.
 */
namespace Belbeno.Oik.Modules.Scheme.Documents.Scheme61850TreeEditor;

using AppBaseNs.DataPresentation;
using AppBaseNs;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.SchemeModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using AppBaseNs.DataServices;
using System.Linq;

[RegularDocument(FactoryId = FactoryIds.Scheme61850TreeEditor, FactoryName = "Редактор привязок МЭК-61850 схемы", DocumentType = typeof(IScheme61850TreeEditorDocument))]
[PartCreationPolicy(CreationPolicy.NonShared)]
[Export(typeof(IScheme61850TreeEditorDocument))]
public sealed class Scheme61850TreeEditorDocumentViewModel : Document, IScheme61850TreeEditorDocument
{
    private readonly IInfrastructure _infr;
    /// <summary>
    /// This is null until SetOwner is called. SchemeId and SchemeTitle tolerate the null, but the
    /// action methods do not.
    /// </summary>
    private ISchemeDocument _owner;
    private IScheme61850TreeEditorView _view;
    /// <summary>
    /// This is null when the owner is null or does not implement IDocument. Any prompt or confirm
    /// would then fail.
    /// </summary>
    private IModalService _modalService;
    private bool _isBusy;

    /// <summary>
    /// Roots are substations. Voltage levels and bays hang below them in each node's Children.
    /// </summary>
    public IObservableCollection<Iec61850Node> Tree { get; }

    public bool IsBusy
    {
        get => _isBusy;
        set
        {
            // Skipping equal values avoids raising a change notification when nothing changed.
            if (_isBusy == value)
                return;
            _isBusy = value;
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsBusy)));
        }
    }

    /// <summary>
    /// This is 0 when no owner is set, and that 0 is what database calls receive in that case.
    /// </summary>
    public int SchemeId => _owner?.SchemeId ?? 0;

    /// <summary>
    /// The owner must also implement ISchemeSvgDocument, because the explicit cast throws
    /// InvalidCastException for a non-null owner that does not.
    /// </summary>
    public string SchemeTitle => ((ISchemeSvgDocument)_owner)?.DocumentName ?? string.Empty;

    [ImportingConstructor]
    public Scheme61850TreeEditorDocumentViewModel(IInfrastructure infr)
    {
        _infr = infr;
        DisplayName = "Редактор привязок МЭК-61850 схемы";
        // The collection is created once and the property has only a getter, so view bindings
        // never need to rebind. Only its contents change.
        Tree = new BindableCollection<Iec61850Node>();
    }

    protected override void OnViewLoaded(object view)
    {
        base.OnViewLoaded(view);
        // The as cast leaves _view null for a view that does not implement the interface, instead
        // of throwing.
        _view = view as IScheme61850TreeEditorView;
    }

    public void SetOwner(ISchemeDocument owner)
    {
        _owner = owner;
        _modalService = (_owner as IDocument)?.GetRelevantModalService();
    }

    /// <summary>
    /// Cleared before the load, so the tree is empty while IsBusy is true; an exception is
    /// reported and clears IsBusy.
    /// </summary>
    public async void UpdateTree()
    {
        IsBusy = true;
        try
        {
            Tree.Clear();
            Tree.AddRange(await _infr.DbService.GetIec61850Tree(SchemeId));
        }
        catch (System.Exception ex)
        {
            _owner?.ShowToastError("Не удалось загрузить дерево: " + ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    public async void AddSubstation()
    {
        var substations = await _infr.DbService.GetIec61850Substations();
        // Every "S" is stripped from each id, and ids that still don't parse count as 0. For
        // example, "S1", "S3" and "Sub" become 1, 3 and 0, so the maximum is 3 and the default is
        // "S4". An empty list gives "S1". The query takes no scheme id.
        var nextId = substations.Select(sub => int.TryParse(sub.Id.Replace("S", ""), out var n) ? n : 0).DefaultIfEmpty(0).Max();
        var defaultId = "S" + (nextId + 1);
        var substationId = string.Empty;
        // The prompt hands the entered text to the callback. A false result returns before
        // anything is written.
        if (!await _modalService.TryPromptAsync(result => substationId = result, "Введите идентификатор новой подстанции на схеме " + SchemeTitle, "Добавить подстанцию", defaultId))
            return;
        // The tree is patched only when the insert reports success, which keeps it matching the
        // database without a reload.
        if (await _infr.DbService.AddIec61850Substation(SchemeId, substationId))
        {
            _owner.ShowToast("Подстанция " + substationId + " успешно добавлена");
            AddSubstationToTree(substationId);
        }
        else
        {
            _owner.ShowToastError("Подстанция " + substationId + " не была добавлена, возможно она уже существует");
        }
    }

    public async void RemoveSubstation(Iec61850Substation substation)
    {
        if (!await _modalService.ConfirmAsync($"Подтвердите удаление подстанции {substation.Id} на схеме {SchemeTitle}", "Удалить подстанцию"))
            return;
        // The result is not inspected. An exception from the call skips both the toast and the
        // tree removal.
        await _infr.DbService.RemoveIec61850Substation(SchemeId, substation);
        _owner.ShowToast("Подстанция " + substation.Id +" удалена");
        RemoveSubstationFromTree(substation);
    }

    public async void AddElementsToSubstation(Iec61850Substation substation)
    {
        // The selection is materialized once so that the count shown in the prompt and the list
        // that gets mapped come from the same snapshot.
        var selectedElements = _owner.GetMultiSelectedElements().ToList();
        if (selectedElements.Count == 0)
        {
            _owner.ShowToastError("Не выбрано ни одного элемента на схеме");
            return;
        }
        if (!await _modalService.ConfirmAsync($"Подтвердите добавление элементов (всего выделено {selectedElements.Count}) к подстанции {substation.Id}", "Добавить элементы"))
            return;
        var elements = _infr.Mapper.Map<List<SchemeElementDto>>(selectedElements);
        var added = await _infr.DbService.AddElementsToSubstation(SchemeId, substation, elements);
        // The count comes from the database call, not from the selection. For example, 5 selected
        // elements can come back as 3 added.
        if (added > 0)
            _owner.ShowToast($"Элементы (всего {added}) добавлены к подстанции {substation.Id}");
        else
            _owner.ShowToastError("Не добавлено ни одного элемента");
    }

    public async void SelectElementsInSubstation(Iec61850Substation substation)
    {
        var elements = await _infr.DbService.GetElementsInIec61850Substation(SchemeId, substation);
        var ids = elements.Select(dto => dto.Id).ToList();
        // The owner selects the scheme elements whose ids were returned, so the binding becomes
        // visible on the scheme.
        _owner.MultiSelectElementsById(ids);
    }

    public async void AddVoltage(Iec61850Substation substation)
    {
        // Unlike substations and bays, voltage ids get no computed number. The prompt just starts
        // with "V".
        var defaultId = "V";
        var voltageId = string.Empty;
        if (!await _modalService.TryPromptAsync(result => voltageId = result, "Введите идентификатор нового уровня напряжения для подстанции " + substation.Id, "Добавить уровень напряжения", defaultId))
            return;
        if (await _infr.DbService.AddIec61850Voltage(SchemeId, substation, voltageId))
        {
            _owner.ShowToast("Уровень напряжения " + voltageId + " успешно добавлен");
            AddVoltageToTree(substation, voltageId);
        }
        else
        {
            _owner.ShowToastError("Уровень напряжения " + voltageId + " не был добавлен, возможно он уже существует");
        }
    }

    public async void AddVoltagesAuto(Iec61850Substation substation)
    {
        if (!await _modalService.ConfirmAsync($"Подтвердите добавление всех уровней напряжения схемы к подстанции {substation.Id}", "Добавить все уровни напряжения"))
            return;
        var voltages = _owner.GetAllVoltageLevelsNames();
        foreach (var voltageId in voltages)
        {
            // Each scheme voltage level name gets a "V" prefix, so "110" becomes "V110". The
            // insert's return value is not consulted before the node is added to the tree.
            await _infr.DbService.AddIec61850Voltage(SchemeId, substation, "V"+voltageId);
            AddVoltageToTree(substation, "V" + voltageId);
        }
        _owner.ShowToast("Все уровни напряжения схемы добавлены");
    }

    public async void RemoveVoltage(Iec61850Voltage voltage)
    {
        if (!await _modalService.ConfirmAsync($"Подтвердите удаление уровня напряжения {voltage.Id} на подстанции {voltage.SubstationId}", "Удалить уровень напряжения"))
            return;
        await _infr.DbService.RemoveIec61850Voltage(SchemeId, voltage);
        _owner.ShowToast("Уровень напряжений " + voltage.Id + " удален");
        RemoveVoltageFromTree(voltage);
    }

    public async void SelectElementsInVoltage(Iec61850Voltage voltage)
    {
        var elements = await _infr.DbService.GetElementsInIec61850Voltage(SchemeId, voltage);
        var ids = elements.Select(dto => dto.Id).ToList();
        _owner.MultiSelectElementsById(ids);
    }

    public async void AddBay(Iec61850Voltage voltage)
    {
        // Numbering works like AddSubstation but only within this voltage level. Existing "B1" and
        // "B2" give "B3".
        var bays = await _infr.DbService.GetIec61850BaysInVoltage(voltage);
        var nextId = bays.Select(bay => int.TryParse(bay.Id.Replace("B", ""), out var n) ? n : 0).DefaultIfEmpty(0).Max();
        var defaultId = "B" + (nextId + 1);
        var bayId = string.Empty;
        if (!await _modalService.TryPromptAsync(result => bayId = result, "Введите идентификатор нового присоединения для уровня напряжения " + voltage.Id, "Добавить присоединение", defaultId))
            return;
        if (await _infr.DbService.AddIec61850Bay(SchemeId, voltage, bayId))
        {
            _owner.ShowToast("Присоединение " + bayId + " успешно добавлено");
            AddBayToTree(voltage, bayId);
        }
        else
        {
            _owner.ShowToastError("Присоединение " + bayId + " не было добавлено, возможно оно уже существует");
        }
    }

    public async void RemoveBay(Iec61850Bay bay)
    {
        if (!await _modalService.ConfirmAsync($"Подтвердите удаление присоединение {bay.Id} на уровне напряжения {bay.VoltageId}", "Удалить присоединение"))
            return;
        await _infr.DbService.RemoveIec61850Bay(SchemeId, bay);
        _owner.ShowToast("Присоединение " + bay.Id +" удалено");
        RemoveBayFromTree(bay);
    }

    public async void AddElementsToBay(Iec61850Bay bay)
    {
        var selectedElements = _owner.GetMultiSelectedElements().ToList();
        if (selectedElements.Count == 0)
        {
            _owner.ShowToastError("Не выбрано ни одного элемента на схеме");
            return;
        }
        if (!await _modalService.ConfirmAsync($"Подтвердите добавление элементов (всего выделено {selectedElements.Count}) к присоединению {bay.Id}", "Добавить элементы"))
            return;
        var elements = _infr.Mapper.Map<List<SchemeElementDto>>(selectedElements);
        var added = await _infr.DbService.AddElementsToIec61850Bay(SchemeId, bay, elements);
        if (added > 0)
            _owner.ShowToast($"Элементы (всего {added}) добавлены к присоединению {bay.Id}");
        else
            _owner.ShowToastError("Не добавлено ни одного элемента");
    }

    public async void SelectElementsInBay(Iec61850Bay bay)
    {
        var elements = await _infr.DbService.GetElementsInIec61850Bay(SchemeId, bay);
        var ids = elements.Select(dto => dto.Id).ToList();
        _owner.MultiSelectElementsById(ids);
    }

    /// <summary>
    /// An empty Children collection is created up front so that AddVoltageToTree can add to it
    /// without a null check.
    /// </summary>
    private void AddSubstationToTree(string substationId)
    {
        Tree.Add(new Iec61850Substation
        {
            Id = substationId,
            Children = new BindableCollection<Iec61850Node>(),
        });
    }

    private void RemoveSubstationFromTree(Iec61850Substation substation)
    {
        Tree.Remove(substation);
    }

    private void AddVoltageToTree(Iec61850Substation substation, string voltageId)
    {
        // The parent id and reference are stored on the node. RemoveVoltageFromTree and
        // AddBayToTree rely on them to find or copy the ancestors.
        substation.Children.Add(new Iec61850Voltage
        {
            Id = voltageId,
            Children = new BindableCollection<Iec61850Node>(),
            SubstationId = substation.Id,
            Substation = substation,
        });
    }

    private void RemoveVoltageFromTree(Iec61850Voltage voltage)
    {
        // The parent is found by id among the root nodes, not through voltage.Substation. An
        // unmatched id removes nothing.
        var sub = Tree.FirstOrDefault(sub => sub.Id == voltage.SubstationId);
        sub?.Children.Remove(voltage);
    }

    private void AddBayToTree(Iec61850Voltage voltage, string bayId)
    {
        // The bay copies its substation from the voltage, so it carries both ancestors and
        // RemoveBayFromTree can walk down by ids.
        voltage.Children.Add(new Iec61850Bay
        {
            Id = bayId,
            Children = new BindableCollection<Iec61850Node>(),
            SubstationId = voltage.SubstationId,
            Substation = voltage.Substation,
            VoltageId = voltage.Id,
            Voltage = voltage,
        });
    }

    private void RemoveBayFromTree(Iec61850Bay bay)
    {
        // The lookup goes down two levels by id, first the substation and then the voltage. A miss
        // at either level leaves the tree unchanged.
        var sub = Tree.FirstOrDefault(sub => sub.Id == bay.SubstationId);
        if (sub == null)
            return;
        var voltage = sub.Children.FirstOrDefault(voltage => voltage.Id == bay.VoltageId);
        voltage?.Children.Remove(bay);
    }

}
