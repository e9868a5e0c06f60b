/*
 * Lists the graphic plans read from the database and lets the user add, edit and remove them. Each
 * row Item wraps an EditablePlan, exposes its fields for display and holds two ItemTag objects for
 * the plan and fact tags. Rows take their commands from the owner when they are built, so the
 * constructor creates the commands before LoadData first runs in OnInitialize. Adding shows the
 * add editor and appends the row only on success. A saved edit reloads the whole list, and removal
 * asks for confirmation, then deletes from the database and drops the row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows.Input;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Utils;
using Tin.Core.Commands;

namespace AppBaseNs.Ui.SingletonDocuments.GraphicPlanList;

[Export(typeof(IGraphicPlanListDocument))]
[PartCreationPolicy(CreationPolicy.NonShared)]
internal sealed class PlanListVm: Document, IGraphicPlanListDocument
{
    /// <summary>
    /// Holds the loaded view, so GetView hands back that same instance.
    /// </summary>
    private IGraphicPlanListView? _view;
    private Item? _currentItem;
    
    public ICommand ItemRemoveCommand { get; }
    public ICommand ItemEditCommand { get; }
    public ICommand ItemTagPasteCommand { get; }
    public ICommand AddItemCommand { get; }
    public Item? CurrentItem
    {
        get => _currentItem;
        set
        {
            // Compares by reference, so assigning the same row again raises no change
            // notification.
            if (ReferenceEquals(_currentItem, value))
            {
                return;
            }

            _currentItem = value;
            NotifyOfPropertyChange();
        }
    }

    protected override ICustomTools CreateToolsForExportToWorkspaceBar() => new Tools(this);

    public override bool IsSystemDocument => true;

    public BindableCollection<Item> Items { get; } = new ();

    [ImportingConstructor]
    public PlanListVm()
    {
        DisplayName = "Редактор плановых графиков";
        // A row built with a null dto starts from the plan defaults. It is appended and selected
        // only when AddAsync returns true.
        AddItemCommand = new RelayCommand(async _ =>
        {
            var item = new Item(this, null);
            if (!await item.EditableItem.AddAsync())
            {
                return;
            }

            Items.Add(item);
            CurrentItem = item;
        });
        ItemRemoveCommand = RelayCommand.Create<Item>(async item =>
        {
            if (!await GetRelevantModalService().ConfirmAsync(
                    $"Подтвердите удаление планового графика \"{item.Name}\"",
                    "Удалить плановый график"))
            {
                return;
            }
            
            // Deletes the record from the database before removing the row.
            Infrastructure.DbService.DbDeleteGraphicPlan(item.Id);
            Items.Remove(item);
            // Keeps the current selection if there is one; otherwise selects the first remaining
            // row, or null when the list is empty.
            CurrentItem = CurrentItem ?? Items.FirstOrDefault();
        });
        ItemEditCommand = RelayCommand.Create<Item>(async item =>
        {
            if (!await item.EditableItem.EditAsync(false))
            {
                return;
            }

            // After a saved edit, LoadData rebuilds every row from the database, replacing all
            // Item instances.
            item.Refresh();
            LoadData();
        });
        ItemTagPasteCommand = RelayCommand.Create<ItemTag>(_ =>
        {
        });
    }

    protected override void OnBaseCreated()
    {
        base.OnBaseCreated();

        OverrideViewType(typeof(PlanListView));
    }

    protected override void OnViewLoaded(object view)
    {
        base.OnViewLoaded(view);

        // Stores the view only if it implements IGraphicPlanListView; otherwise _view stays null
        // and GetView falls back to the base.
        _view = view as IGraphicPlanListView;
    }

    public override object GetView(object? context = null) => _view ?? base.GetView(context);

    protected override void OnInitialize()
    {
        base.OnInitialize();

        LoadData();
    }

    protected override void OnActivate()
    {
        base.OnActivate();

        RefreshView();
    }

    protected override void OnDeactivate(bool close)
    {
        base.OnDeactivate(close);
    }

    /// <summary>
    /// Builds the rows in a temporary list before clearing and refilling Items. A null result from
    /// DbReadGraphicPlans leaves Items empty.
    /// </summary>
    public void LoadData()
    {
        var list = new List<Item>();
        var data = Infrastructure.DbService.DbReadGraphicPlans();
        data?.ForEach(dto=> list.Add(new Item(this, dto)));

        Items.Clear();
        Items.AddRange(list);
    }
}

/// <summary>
/// One list row. Its display properties read straight from EditableItem, and its commands are the
/// owner's shared instances.
/// </summary>
internal class Item : Tin.Core.ModelBase
{
    private readonly PlanListVm _owner;

    public ICommand RemoveCommand { get; }
    public ICommand EditCommand { get; }

    public EditablePlan EditableItem { get; }
        
    [Display(Name = "ID")]
    public Guid Id => EditableItem.Id;

    [Display(Name = "Наименование")]
    public string Name => EditableItem.Name;

    [Display(Name = "Номинал")]
    public float Nom => EditableItem.Nom;

    public ItemTag PlanTag { get; }
    public ItemTag FactTag { get; }

    public int FaultMarginUpperInPercent => EditableItem.FaultMarginUpperInPercent;
    
    public int FaultMarginLowerInPercent => EditableItem.FaultMarginLowerInPercent;

    [Display(Name = "Шаг")]
    public int PlanStepInMinutes => EditableItem.PlanStepInMinutes;

    public Item(PlanListVm owner, GraphicPlanDto? dto)
    {
        // Construction runs with IsNotifying false, which is set back to true only after every
        // member is assigned.
        IsNotifying = false;
        _owner = owner;
        var editableItem = new EditablePlan(dto)
        {
            Parent = owner,
            DialogPlace = DialogPlace.WorkspaceModal
        };
        EditableItem = editableItem;
        RemoveCommand = owner.ItemRemoveCommand;
        EditCommand = owner.ItemEditCommand;
        PlanTag = new ItemTag(owner, this, true);
        FactTag = new ItemTag(owner, this, false);
        IsNotifying = true;
    }
}

/// <summary>
/// One tag cell of a row. IsPlan picks whether the TMA string and tag name come from the plan side
/// or the fact side.
/// </summary>
internal class ItemTag : Tin.Core.ModelBase
{
    public Item Item { get; }
    public bool IsPlan { get; }
    public ICommand PasteCommand { get; }
    public string TmaString => IsPlan ? Item.EditableItem.PlanTma.TmaString : Item.EditableItem.FactTma.TmaString;
    public string? TagName => IsPlan ? Item.EditableItem.PlanTagName : Item.EditableItem.FactTagName;

    public ItemTag(PlanListVm owner, Item item, bool isPlan)
    {
        Item = item;
        IsPlan = isPlan;
        PasteCommand = owner.ItemTagPasteCommand;
    }
}
