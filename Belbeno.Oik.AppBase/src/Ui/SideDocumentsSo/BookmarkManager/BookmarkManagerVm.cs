/*
 * Side panel that lists saved pages (bookmarks) in two lists: the user's own and foreign ones.
 * Both are reloaded from the data context on each activation and sorted by OrderIx, then by name.
 * While the panel is active it follows the current tab's workspace through a shell event, and most
 * commands rely on that workspace to add, replace or open in the current tab. Reordering changes
 * only the in-memory lists and raises dirty flags; OnDeactivate writes the new order back,
 * renumbering 10, 20, 30 and so on. Infrastructure and shell come from OnImportsSatisfied, so they
 * are null until composition completes.
 */
using Caliburn.Micro;

using Belbeno.Oik.Utils;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using static System.StringComparison;

using AppBaseNs.DataServices;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;

using Tin.Core;
using Tin.Core.Commands;

using System.Xml.Linq;

using AppBaseNs.DataPresentation;

namespace AppBaseNs.Ui.SideDocumentsSo.BookmarkManager;

[SideDocument(
    FactoryId = "BookmarkManager",
    FactoryName = "Диспетчер закладок",
    DocumentType = typeof(IBookmarkManagerDocument),
    Sides = Sides.Right,
    StaysOpen = true
)]
[ViewType(typeof(BookmarkManagerView))]
[Export(typeof(IBookmarkManagerDocument)), PartCreationPolicy(CreationPolicy.NonShared)]
public class BookmarkManagerVm : Document,
    IPartImportsSatisfiedNotification,
    IBookmarkManagerDocument, IBookmarkManagerItemOwner
{
	#region infra

	private IInfrastructure _infr;
	private IShell _shell;
	private IBookmarkManagerView? _view;

	public IInfrastructure Infr => _infr;
	/// <summary>
	/// Set on activation and on every tab switch, cleared on deactivation; the CanExecute checks of
	/// add, replace and open-in-current-tab read it.
	/// </summary>
	private IWorkspace? _currentWorkspace;
	public IWorkspace? CurrentWorkspace => _currentWorkspace;

	/// <summary>
	/// Dirty flags for the own and foreign order, set by the collection handlers and by the
	/// commands, cleared only in EnsureSaveChanges.
	/// </summary>
	private bool _hasChangesOfOrder1;
	private bool _hasChangesOfOrder2;

	private readonly BindableCollection<Item> _ownItems = [];
	public BindableCollection<Item> OwnItems => _ownItems;
	private readonly BindableCollection<Item> _foreignItems = [];
	public BindableCollection<Item> ForeignItems => _foreignItems;
	public bool HasForeignItems => _foreignItems.Count != 0;

	private bool _isAddDialogVisible;
	public bool IsAddDialogVisible {
		get => _isAddDialogVisible;
		set => this.SetPropertyValue(ref _isAddDialogVisible, value);
	}
	private string _newName;
	public string NewName {
		get => _newName;
		set => this.SetPropertyValue(ref _newName, value);
	}

	public ICommand ToggleAddDialogCommand { get; }
	/// <summary>
	/// Focus moves to the name box only when the dialog opens, not when it closes.
	/// </summary>
	private void ToggleAddDialog() {
		IsAddDialogVisible = !IsAddDialogVisible;
		if (IsAddDialogVisible)
			_view?.SetFocusToNewNameTextBox();
	}

	public ICommand AddItemCommand { get; }

	public ICommand ItemUpdateCommand { get; }
	public ICommand ItemRemoveCommand { get; }
	public ICommand ItemUpCommand { get; }
	public ICommand ItemDownCommand { get; }
	public ICommand ItemOpenCommand { get; }
	public ICommand ItemOpenInCurTabCommand { get; }
	public ICommand ItemOpenInNewTabCommand { get; }

	public ICommand ItemEditCommand { get; }

	public override string GetFullDisplayName() => "Диспетчер закладок";
	protected override string GetShortDisplayName() => "Диспетчер закладок";

	#endregion
	#region construction

	public BookmarkManagerVm() {
		// Only Add and Move mark the order dirty; a removal keeps the relative order of the
		// remaining items.
		_ownItems.CollectionChanged += (s, e) => {
			if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Move)
				_hasChangesOfOrder1 = true;
		};
		_foreignItems.CollectionChanged += (s, e) => {
			if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Move)
				_hasChangesOfOrder2 = true;
		};

		ToggleAddDialogCommand = new RelayCommand(p => ToggleAddDialog());

		// The new bookmark goes to the top of the own list, and the flag ensures that position is
		// persisted on deactivation.
		AddItemCommand = new RelayCommand(p => {
			Item item = new Item(this, Infr.DataContext.PageUpdateApi.Add(_currentWorkspace, _newName));
			_ownItems.Insert(0, item);
			_hasChangesOfOrder1 = true;
		}, p => _currentWorkspace != null);

		ItemUpdateCommand = new RelayCommand(p => {
			Item item = (Item)p;
			bool confirmed = _infr.WindowModalService.Confirm($"Подтвердите замену закладки \"{item.Name}\" текущей страницей", "Заменить");
			if (!confirmed) return;
			// Overwrites the stored bookmark with the current workspace; the local item is not
			// reloaded here.
			_infr.DataContext.PageUpdateApi.Update(item.Id, _currentWorkspace, null);
		}, p => _currentWorkspace != null);
		// Has no CanExecute check: without a current workspace, or with the alternative modifier
		// held, a null holder is passed.
		ItemOpenCommand = new RelayCommand(async p => {
			Item item = (Item)p;
			IWorkspaceHolder? workspaceHolder = _currentWorkspace?.TryGetWorkspaceHolder();
			if (_shell.IsAlternativeModifierOn()) {
				workspaceHolder = null;
			}
			await _infr.BuildAndActivateWorkspaceAsync(workspaceHolder, item.Id, item.XmlContent, item.Name, false, LoadOptions.None);
		});
		ItemOpenInCurTabCommand = new RelayCommand(async p => {
			Item item = (Item)p;
			// No null check is needed here because CanExecute requires a current workspace.
			IWorkspaceHolder? workspaceHolder = _currentWorkspace.TryGetWorkspaceHolder();
			await _infr.BuildAndActivateWorkspaceAsync(workspaceHolder, item.Id, item.XmlContent, item.Name, false, LoadOptions.None);
		}, p => _currentWorkspace != null);
		ItemOpenInNewTabCommand = new RelayCommand(async p => {
			Item item = (Item)p;
			// Opens in a fresh, unlocked holder and is the only open command passing true as the
			// fifth argument.
			IWorkspaceHolder workspaceHolder = _infr.CreateWorkspaceHolder(null, WorkspaceHolderLockSeverity.None);
			await _infr.BuildAndActivateWorkspaceAsync(workspaceHolder, item.Id, item.XmlContent, item.Name, true, LoadOptions.None);
		});
		ItemRemoveCommand = new RelayCommand(p => {
			Item item = (Item)p;
			bool confirmed = _infr.WindowModalService.Confirm($"Подтвердите удаление закладки \"{item.Name}\"", "Удалить");
			if (!confirmed) return;
			// The bookmark is deleted in the data store before it is removed from the own list.
			_infr.DataContext.PageUpdateApi.Remove(item.Id);
			_ownItems.Remove(item);
		});
		ItemEditCommand = new RelayCommand(p => {
			Item item = (Item)p;
			// The callback maps the edited item to a PageDto and sends it for update.
			item.EditModal(true, null, () => {
				PageDto dto = _infr.Mapper.Map<EditableBookmark, PageDto>(item);
				_infr.DataContext.PageUpdateApi.UpdateEditableData(dto);
				return true;
			});
		});
		ItemUpCommand = new RelayCommand(p => {
			Item item = (Item)p;
			// The item's IsMy decides which list and which dirty flag are used; for example, up on
			// index 2 moves the item to index 1. The bounds come from CanMoveUp and CanMoveDown.
			BindableCollection<Item> collection = item.IsMy ? _ownItems : _foreignItems;
			int ind = collection.IndexOf(item);
			collection.Move(ind, ind - 1);
			if (item.IsMy) _hasChangesOfOrder1 = true;
			else _hasChangesOfOrder2 = true;
		}, p => p != null && ((Item)p).CanMoveUp());
		ItemDownCommand = new RelayCommand(p => {
			Item item = (Item)p;
			BindableCollection<Item> collection = item.IsMy ? _ownItems : _foreignItems;
			int ind = collection.IndexOf(item);
			collection.Move(ind, ind + 1);
			if (item.IsMy) _hasChangesOfOrder1 = true;
			else _hasChangesOfOrder2 = true;
		}, p => p != null && ((Item)p).CanMoveDown());
	}

	protected override void OnBaseCreated() {
		base.OnBaseCreated();
		OverrideViewType(typeof(BookmarkManagerView));
	}

	#endregion

	void IPartImportsSatisfiedNotification.OnImportsSatisfied() {
		// Infrastructure is resolved from the IoC container here rather than injected, and the
		// shell is taken from it.
		_infr = IoC.Get<IInfrastructure>();
		_shell = _infr.Shell;
	}
	protected override void OnViewAttached(object view, object context) {
		// A second, different view is an error, and the attached view must implement
		// IBookmarkManagerView.
		if (_view != null && view != _view) Throws.Error();
		_view = view as IBookmarkManagerView;
		Requires.Reference.NotNull(_view, "IPageListView");
	}
	protected override void OnViewLoaded(object view) {
		base.OnViewLoaded(view);
		// Relies on OnViewAttached having already set _view.
		_view.OnModelLoaded(this);
	}

	public override object GetView(object context = null) {
		// Hands back the cached view so the same instance is reused.
		return _view ?? base.GetView(context);
	}

	protected override void OnInitialize() {
		base.OnInitialize();
	}
	protected override void OnActivate() {
		base.OnActivate();
		// The workspace is registered before items load so NewName and the CanExecute checks are
		// valid from the start.
		RegisterCurrentWorkspace(_shell.CurrentTabWorkspace);
		_shell.CurrentTabWorkspaceChangedEvent.AddHandler(OnCurrentTabWorkspaceChanged);
		PopulateItems();
		RefreshView();
	}
	protected override void OnDeactivate(bool close) {
		// Saves before unsubscribing and before clearing the workspace.
		EnsureSaveChanges();
		_shell.CurrentTabWorkspaceChangedEvent.RemoveHandler(OnCurrentTabWorkspaceChanged);
		_currentWorkspace = null;
		base.OnDeactivate(close);
	}

	private void OnCurrentTabWorkspaceChanged(IWorkspace workspace, object dummy) {
		RegisterCurrentWorkspace(workspace);
	}
	/// <summary>
	/// Null gives an empty name; Identity workspaces use WorkspaceName; others use FullDisplayName,
	/// except a canvas whose Bed is an empty class, which gets a fixed label. Each call overwrites
	/// whatever the user typed.
	/// </summary>
	private void RegisterCurrentWorkspace(IWorkspace workspace) {
		_currentWorkspace = workspace;
		string name = "";
		if (workspace != null) {
			if (workspace.ShortDisplayNameType == DisplayNameType.Identity)
				name = workspace.WorkspaceName;
			else {
				name = workspace.FullDisplayName;
				if (workspace is ICanvasWorkspace cv)
					if (cv.Bed?.IsEmptyClass ?? false)
						name = "Виджеты";
			}
		}
		NewName = name;
		RefreshView();
	}

	protected override bool SideDocument_OnShow() {
		// The panel shows only after login has completed.
		return ((Infrastructure)_infr).LoginInfo.IsLoginDone;
	}

	/// <summary>
	/// Builds into temporary lists, sorts them, then replaces the contents; for example, (10,"B"),
	/// (20,"A"), (10,"A") sort to (10,"A"), (10,"B"), (20,"A"). A null collection yields an empty
	/// list.
	/// </summary>
	private void PopulateItems() {
		List<Item> own1 = [], own2 = [];
		var ownItemsDict = _infr.DataContext.OwnPageCollection;
		if (ownItemsDict != null) {
			ownItemsDict.Values.ForEach(dto => {
				own1.Add(new Item(this, dto));
			});
		}
		var foreignItemsDict = _infr.DataContext.ForeignPageCollection;
		if (foreignItemsDict != null) {
			foreignItemsDict.Values.ForEach(dto => {
				own2.Add(new Item(this, dto));
			});
		}
		own1.Sort((it1, it2) => {
			int result = it1.OrderIx.CompareTo(it2.OrderIx);
			if (result == 0)
				result = string.Compare(it1.Name, it2.Name, CurrentCulture);
			return result;
		});
		own2.Sort((it1, it2) => {
			int result = it1.OrderIx.CompareTo(it2.OrderIx);
			if (result == 0)
				result = string.Compare(it1.Name, it2.Name, CurrentCulture);
			return result;
		});
		_ownItems.Clear();
		_foreignItems.Clear();
		_ownItems.AddRange(own1);
		if (own2.Count == 0) return;
		_foreignItems.AddRange(own2);
	}

	private void EnsureSaveChanges() {
		if (_hasChangesOfOrder1) SaveChangesOfOrderOwn();
		if (_hasChangesOfOrder2) SaveChangesOfOrderForeign();
		// Both flags are cleared even when nothing was saved.
		_hasChangesOfOrder1 = false;
		_hasChangesOfOrder2 = false;
	}
	/// <summary>
	/// Renumbers items in displayed order, so three items get 10, 20 and 30 locally and in the
	/// store; items in the own list with IsMy false are skipped.
	/// </summary>
	private void SaveChangesOfOrderOwn() {
		int orderIx = 0;
		_ownItems.Where(it => it.IsMy).ForEach(it => {
			orderIx += 10;
			it.OrderIx = orderIx;
			Infr.DataContext.PageUpdateApi.UpdateOrderIxForOwn(it.Id, it.OrderIx);
		});
	}
	private void SaveChangesOfOrderForeign() {
		int orderIx = 0;
		// Mirrors the own-list save for foreign items, writing through the foreign update call.
		_foreignItems.Where(it => !it.IsMy).ForEach(it => {
			orderIx += 10;
			it.OrderIx = orderIx;
			Infr.DataContext.PageUpdateApi.UpdateOrderIxForForeign(it.Id, it.OrderIx);
		});
	}
	public override void RefreshView() {
		base.RefreshView();
	}
}
