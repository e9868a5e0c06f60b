/*
 * Lists widget bar templates from the data context and lets the user add, remove, reorder and
 * apply them. Each activation rebuilds Templates from BarsTemplateCollection, putting locked
 * templates first and ordering each group by OrderIx. Every row is a Template that borrows this
 * model's commands through ITemplateOwner. Add and remove call BarsTemplateUpdateApi at once,
 * while moves and additions only set _hasChangesOfOrder; deactivation then writes new order
 * indices for the unlocked templates. Applying a template passes its XML to BarsLoader after
 * confirmation.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using System.Xml.Linq;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.IO;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Utils;
using Tin.Core;
using Tin.Core.Commands;

namespace AppBaseNs.Ui.SingletonDocuments.BarsManager;

/// <summary>
/// NonShared: each resolution creates a separate list with its own rows and order flag.
/// </summary>
[Export(typeof(IBarsTemplateList))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class BarsTemplateListViewModel : Document, IBarsTemplateList, IPartImportsSatisfiedNotification, ITemplateOwner
{
    private IInfrastructure _infr;
    private IShell _shell;
    public IInfrastructure Infr => _infr;
    
    /// <summary>
    /// The order of this collection is both the displayed order and the order SaveChangesOfOrder
    /// persists.
    /// </summary>
    private readonly BindableCollection<Template> _templates = new();
    public BindableCollection<Template> Templates => _templates;
    
    public ICommand TemplateRemoveCommand { get; }
    public ICommand TemplateUpCommand { get; }
    public ICommand TemplateDownCommand { get; }
    public ICommand TemplateBuildBarCommand { get; }
    
    private Template? _currentTemplate;
    public Template? CurrentTemplate
    {
        get => _currentTemplate;
        set
        {
            // Assigning the same instance raises no change notification.
            if (ReferenceEquals(_currentTemplate, value))
            {
                return;
            }
            _currentTemplate = value;
            NotifyOfPropertyChange(nameof(CurrentTemplate));
        }
    }
    
    private bool _hasChangesOfOrder;
    
    private bool _isAddDialogVisible;
    
    public bool IsAddDialogVisible
    {
        get => _isAddDialogVisible;
        set => this.SetPropertyValue(ref _isAddDialogVisible, value);
    }

    private string? _newName;

    public string? NewName
    {
        get => _newName;
        set => this.SetPropertyValue(ref _newName, value);
    }

    public ICommand ToggleAddDialogCommand { get; }
    public ICommand AddTemplateCommand { get; }
    
    public BarsTemplateListViewModel()
    {
        // Only Add and Move actions set the order flag; Remove, Replace and Reset leave it as it
        // is.
        _templates.CollectionChanged += (s, e) =>
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Move:
                    _hasChangesOfOrder = true;
                    break;
            }
        };
        ToggleAddDialogCommand = new RelayCommand(_ =>
        {
            ToggleAddDialog();
        });
        // Saves the current non-empty bars as a new template named by NewName, and does nothing
        // when there are none. The returned DTO becomes the selected row, then the name is cleared
        // and the dialog closed.
        AddTemplateCommand = new RelayCommand(_ =>
        {
            var bars = _shell.GetNonEmptyBars().ToArray();
            if (bars.Length == 0)
            {
                return;
            }

            var dto = _infr.DataContext.BarsTemplateUpdateApi.Add(bars, _newName);
            var newTemplate = new Template(this, dto);
            _templates.Add(newTemplate);
            CurrentTemplate = newTemplate;
            _hasChangesOfOrder = true; // Добавление нового нестандартного шаблона, перестанавливает его в конец нестандарта. на сервере!
            NewName = string.Empty;
            IsAddDialogVisible = false;
        });
        TemplateRemoveCommand = new RelayCommand(
            p =>
            {
                // Locked templates are ignored here as well, although their rows get no
                // RemoveCommand.
                var template = (Template)p;
                if (template.IsLocked)
                {
                    return;
                }
                var options = new ConfirmDialogOptions
                {
                    Title = "Удаление шаблона",
                    Content = $"Подтвердите удаление шаблона \"{template.Name}\"",
                    OkButtonContent = "Удалить шаблон",
                };
                if (!_infr.WindowModalService.Confirm(options))
                {
                    return;
                }
                // The server copy is removed before the local row, and only after the user
                // confirms.
                _infr.DataContext.BarsTemplateUpdateApi.Remove(template.Id);
                _templates.Remove(template);
                // Keeps the current selection if there is one; otherwise selects the first
                // remaining row, or null when the list is empty.
                CurrentTemplate = CurrentTemplate ?? _templates.FirstOrDefault();
            }
        );
        // Enabled for every row, locked or not; nothing is loaded unless the user confirms.
        TemplateBuildBarCommand = new RelayCommand(
            async p =>
            {
                var template = (Template)p;
                var options = new ConfirmDialogOptions
                {
                    Title = "Применение шаблона",
                    Content = $"Подтвердите применение шаблона \"{template.Name}\"",
                    OkButtonContent = "Применить шаблон",
                };
                if (!_infr.WindowModalService.Confirm(options))
                {
                    return;
                }

                using var loader = new BarsLoader();
                // The load task is awaited, so the loader is disposed only after loading has finished.
                await loader.LoadFromXmlStringAsync(template.XmlContent);
            },
            _ => true
        );
        // Moves an unlocked row one step earlier; Template.CanMoveUp blocks the first row and any
        // move into the locked group. Example: in [L1, L2, A, B], where the L rows are locked, A
        // at index 2 cannot move and B at index 3 moves to 2.
        TemplateUpCommand = new RelayCommand(
            p =>
            {
                var template = (Template)p;
                if (template.IsLocked)
                {
                    return;
                }
                var index = _templates.IndexOf(template);
                _templates.Move(index, index - 1);
                _hasChangesOfOrder = true;
            },
            p =>
            {
                var template = (Template)p;
                return template.CanMoveUp();
            }
        );
        // Mirrors the up command: the last row cannot move down, and neither can an unlocked row
        // whose next neighbour is locked.
        TemplateDownCommand = new RelayCommand(
            p =>
            {
                var template = (Template)p;
                if (template.IsLocked)
                {
                    return;
                }
                var index = _templates.IndexOf(template);
                _templates.Move(index, index + 1);
                _hasChangesOfOrder = true;
            },
            p =>
            {
                var template = (Template)p;
                return template.CanMoveDown();
            }
        );
    }
    
    public override string GetFullDisplayName() => "Шаблоны панелей виджетов";
    
    protected override string GetShortDisplayName() => "Шаблоны панелей виджетов";

    void IPartImportsSatisfiedNotification.OnImportsSatisfied()
    {
        _infr = IoC.Get<IInfrastructure>();
        _shell = _infr.Shell;
    }
    
    private IBarsTemplateListView? _view;
    protected override void OnViewAttached(object view, object context)
    {
        if (_view != null && view != _view)
        {
            throw new SystemException("ERROR");
        }
        _view = view as IBarsTemplateListView;
        ArgumentNullException.ThrowIfNull(_view, nameof(IBarsTemplateListView));
    }

    public override object GetView(object? context = null) => _view ?? base.GetView(context);
    
    protected override void OnInitialize()
    {
        base.OnInitialize();
    }

    /// <summary>
    /// Rebuilds the rows from the data context on each activation, replacing the previous row
    /// objects.
    /// </summary>
    protected override void OnActivate()
    {
        base.OnActivate();
        PopulateItems();
        RefreshView();
    }

    protected override void OnDeactivate(bool close)
    {
        // Pending order changes are saved once on deactivation, then the flag is reset.
        if (_hasChangesOfOrder)
        {
            SaveChangesOfOrder();
            _hasChangesOfOrder = false;
        }
        base.OnDeactivate(close);
    }

    private void ToggleAddDialog()
    {
        IsAddDialogVisible = !IsAddDialogVisible;
        // Focus moves only when the dialog opens; _view is null until a view attaches.
        if (IsAddDialogVisible)
        {
            _view?.SetFocusToNewNameTextBox();
        }
    }

    private void PopulateItems()
    {
        var items = new List<Template>();
        var collection = _infr.DataContext.BarsTemplateCollection;
        // A null collection leaves the list empty.
        collection?.Values.ForEach(dto => items.Add(new Template(this, dto)));
        // Example: comparing a locked row with an unlocked one gives false.CompareTo(true) = -1,
        // so the locked row sorts first; rows with the same lock state are ordered by ascending
        // OrderIx.
        items.Sort((it1, it2) =>
        {
            // Блокированные всегда выше, в каждой группе сортируем по OrderIx
            var cp = it2.IsLocked.CompareTo(it1.IsLocked);
            cp = cp == 0 ? it1.OrderIx.CompareTo(it2.OrderIx) : cp;
            return cp;
        });
        _templates.Clear();
        _templates.AddRange(items);
    }

    /// <summary>
    /// Renumbers the unlocked rows in display order from 510 in steps of 10 (510, 520, 530, ...)
    /// and sends each index in its own UpdateOrderIx call; locked rows keep their OrderIx.
    /// </summary>
    private void SaveChangesOfOrder()
    {
        _hasChangesOfOrder = false;
        var orderIx = 500;
        _templates.Where(it => !it.IsLocked).ForEach(it =>
        {
            orderIx += 10;
            it.OrderIx = orderIx;
            _infr.DataContext.BarsTemplateUpdateApi.UpdateOrderIx(it.Id, it.OrderIx);
        });
    }

    public override void RefreshView()
    {
        base.RefreshView();
    }
}
