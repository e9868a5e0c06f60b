/*
 * Side panel view model that lists own bookmarks (IsMy) and foreign ones, adds one from the
 * current tab, and lets the user replace, edit, remove, reorder and open them. Activation tracks
 * the shell's current tab workspace, then rebuilds both lists from the data context sorted by
 * stored order. Additions and reorders only set dirty flags, and the new order is written back in
 * one pass when the panel deactivates. Each Item borrows its commands from the manager through
 * IBookmarkManagerItemOwner, and ItemTemplateSelector picks a separator or regular template for
 * each item.
 */
using Telerik.Windows.DragDrop;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.Ui.Editors;
using Caliburn.Micro;
using Belbeno.Oik.Utils;
using Telerik.Windows.Controls;
using Telerik.Windows.DragDrop.Behaviors;
using Tin.Core;
using Tin.Core.Commands;

namespace AppBaseNs.Ui.SideDocumentsSo.BookmarkManager
{
    [SideDocument(FactoryId = "BookmarkManager", Sides = Sides.Right, StaysOpen = true,
        FactoryName = "Диспетчер закладок",
        DocumentType = typeof(IBookmarkManagerDocument))]
    [Export(typeof(IBookmarkManagerDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class BookmarkManagerDocumentViewModel : Document, IPartImportsSatisfiedNotification,
        IBookmarkManagerDocument, IBookmarkManagerItemOwner
    {
        #region Fields

        private IInfrastructure _infr;
        private IShell _shell;

        private IWorkspace _currentWorkspace;

        /// <summary>
        /// Dirty flags for each list's order. They are set by Add or Move changes and by the
        /// up/down commands, and cleared only in EnsureSaveChanges.
        /// </summary>
        private bool _hasChangesOfOrderOwn;
        private bool _hasChangesOfOrderForeign;

        /// <summary>
        /// View captured in OnViewAttached, used to focus the name box and returned by GetView.
        /// </summary>
        private IBookmarkManagerDocumentView _view;

        #endregion Fields

        #region Properties

        public IInfrastructure Infr => _infr;

        public IWorkspace CurrentWorkspace => _currentWorkspace;

        public BindableCollection<Item> OwnItems => _ownItems;

        public BindableCollection<Item> ForeignItems => _foreignItems;

        public bool HasForeignItems => _foreignItems.Count == 0 ? false : true;

        private bool _isAddDialogVisible;

        public bool IsAddDialogVisible
        {
            get => _isAddDialogVisible;
            set => this.SetPropertyValue(ref _isAddDialogVisible, value);
        }

        private string _newName;

        public string NewName
        {
            get => _newName;
            set => this.SetPropertyValue(ref _newName, value);
        }

        public ICommand ToggleAddDialogCommand { get; }
        public ICommand AddItemCommand { get; }

        /// <summary>
        /// Flips the add panel and asks the view to focus the name box only when the panel opens. A
        /// view not yet attached is skipped.
        /// </summary>
        private void ToggleAddDialog()
        {
            IsAddDialogVisible = !IsAddDialogVisible;
            if (IsAddDialogVisible)
                _view?.SetFocusToNewNameTextBox();
        }
        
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

        #endregion Properties

        #region IBookmarkManagerDocument Members

        private readonly BindableCollection<Item> _ownItems = new BindableCollection<Item>();
        private readonly BindableCollection<Item> _foreignItems = new BindableCollection<Item>();

        /// <summary>
        /// Wires change tracking and builds every command once. The CanExecute lambdas read fields
        /// at call time, so commands that need a workspace become available once OnActivate
        /// registers one.
        /// </summary>
        public BookmarkManagerDocumentViewModel()
        {
            _ownItems.CollectionChanged += (s, e) =>
            {
                // Only Add and Move mark the order dirty; a Remove alone does not.
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                    case NotifyCollectionChangedAction.Move:
                        _hasChangesOfOrderOwn = true;
                        break;
                }
            };

            _foreignItems.CollectionChanged += (s, e) =>
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                    case NotifyCollectionChangedAction.Move:
                        _hasChangesOfOrderForeign = true;
                        break;
                }
            };

            ToggleAddDialogCommand = new RelayCommand(p =>
            {
                ToggleAddDialog();
            });

            // Creates the bookmark for the current workspace under the typed name and puts it at
            // the top of the own list. The order is marked dirty so the own order is rewritten on
            // deactivation.
            AddItemCommand = new RelayCommand(p =>
            {
                var item = new Item(this, Infr.DataContext.PageUpdateApi.Add(_currentWorkspace, _newName));
                _ownItems.Insert(0, item);
                _hasChangesOfOrderOwn = true;
            }, p => _currentWorkspace != null);

            ItemUpdateCommand = new RelayCommand(p =>
            {
                var item = (Item)p;

                // Nothing is sent if the user declines; otherwise the stored bookmark is
                // overwritten with the current workspace.
                if (!_infr.WindowModalService.Confirm("Подтвердите замену закладки \"" + item.Name + "\" текущей страницей", "Заменить")) return;

                _infr.DataContext.PageUpdateApi.Update(item.Id, _currentWorkspace);
            }, p => _currentWorkspace != null);

            // Opens into the current tab's workspace holder when there is one. With the shell's
            // alternative modifier held, or with no current workspace, a null holder is passed
            // instead.
            ItemOpenCommand = new RelayCommand(async p =>
            {
                var item = (Item)p;

                var workspaceHolder = _currentWorkspace?.TryGetWorkspaceHolder();

                if (_shell.IsAlternativeModifierOn())
                    workspaceHolder = null;

                await Infr.BuildAndActivateWorkspaceAsync(workspaceHolder, item.Id, item.XmlContent, item.Name, false);
            });

            ItemOpenInCurTabCommand = new RelayCommand(async p =>
            {
                var item = (Item)p;
                // CanExecute requires a current workspace, so the holder is taken from it
                // directly.
                var workspaceHolder = _currentWorkspace.TryGetWorkspaceHolder();
                await Infr.BuildAndActivateWorkspaceAsync(workspaceHolder, item.Id, item.XmlContent, item.Name, false);
            }, p => _currentWorkspace != null);

            ItemOpenInNewTabCommand = new RelayCommand(async p =>
            {
                var item = (Item)p;
                // Always builds a fresh holder with no lock and passes true as the last argument,
                // where the current-tab paths pass false.
                var workspaceHolder = Infr.CreateWorkspaceHolder(null, WorkspaceHolderLockSeverity.None);
                await Infr.BuildAndActivateWorkspaceAsync(workspaceHolder, item.Id, item.XmlContent, item.Name, true);
            });

            ItemRemoveCommand = new RelayCommand(p =>
            {
                var item = (Item)p;

                // After confirmation the bookmark is deleted through the page API and dropped from
                // the own list only; this removal does not mark the order dirty.
                if (!_infr.WindowModalService.Confirm("Подтвердите удаление закладки \"" + item.Name + "\"", "Удалить")) return;

                _infr.DataContext.PageUpdateApi.Remove(item.Id);
                _ownItems.Remove(item);
            });

            ItemEditCommand = new RelayCommand(p =>
            {
                var item = (Item)p;
                // The modal callback maps the edited item back to a dto, sends its editable data
                // and then returns true.
                item.EditModal(true, null, () =>
                {
                    var dto = item.MapToDto();
                    _infr.DataContext.PageUpdateApi.UpdateEditableData(dto);
                    return true;
                });
            });

            ItemUpCommand = new RelayCommand(p =>
            {
                var item = (Item)p;

                // Moves the item within the list it belongs to. CanMoveUp has already ruled out
                // the top position and a neighbour of the other kind, so ix - 1 stays in range.
                // Example: moving from index 3 puts the item at 2 and the former index-2 item at
                // 3.
                var coll = item.IsMy ? _ownItems : _foreignItems;
                var ix = coll.IndexOf(item);
                coll.Move(ix, ix - 1);

                if (item.IsMy)
                    _hasChangesOfOrderOwn = true;
                else
                    _hasChangesOfOrderForeign = true;

            }, p => p != null && ((Item)p).CanMoveUp());

            ItemDownCommand = new RelayCommand(p =>
            {
                var item = (Item)p;

                var coll = item.IsMy ? _ownItems : _foreignItems;
                var ix = coll.IndexOf(item);
                // Mirror of the up command: CanMoveDown rules out the last position, so ix + 1
                // stays in range.
                coll.Move(ix, ix + 1);

                if (item.IsMy)
                    _hasChangesOfOrderOwn = true;
                else
                    _hasChangesOfOrderForeign = true;

            }, p => p != null && ((Item)p).CanMoveDown());
        }
        
        /// <summary>
        /// Resolves the infrastructure from the container after MEF composition. OnActivate and the
        /// commands use _infr and _shell, so this must run before activation.
        /// </summary>
        void IPartImportsSatisfiedNotification.OnImportsSatisfied()
        {
            _infr = IoC.Get<IInfrastructure>();
            _shell = _infr.Shell;
        }

        protected override void OnViewAttached(object view, object context)
        {
            // One view per instance: reattaching the same view is allowed, a different one throws,
            // and a view lacking IBookmarkManagerDocumentView fails with ArgumentNullException.
            if (_view != null && view != _view)
                throw new SystemException("ERROR");

            _view = view as IBookmarkManagerDocumentView;
            ArgumentNullException.ThrowIfNull(_view, nameof(IBookmarkManagerDocumentView));
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            // Hands this view model to the view once it is loaded, relying on OnViewAttached
            // having captured _view.
            _view.OnModelLoaded(this);
        }

        public override object GetView(object context = null)
        {
            return _view ?? base.GetView(context);
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
        }

        /// <summary>
        /// Order matters here. The workspace is registered first so NewName and the
        /// workspace-dependent commands are ready. The handler is then attached to follow later tab
        /// switches, and both lists are rebuilt from the data context.
        /// </summary>
        protected override void OnActivate()
        {
            base.OnActivate();

            RegisterCurrentWorkspace(_shell.CurrentTabWorkspace); // CurrentWorkspace
            _shell.CurrentTabWorkspaceChangedEvent.AddHandler(OnCurrentTabWorkspaceChanged);

            PopulateItems();

            RefreshView();
        }

        protected override void OnDeactivate(bool close)
        {
            // Pending order changes are saved first, before the handler is detached and the
            // workspace released.
            EnsureSaveChanges();

            _shell.CurrentTabWorkspaceChangedEvent.RemoveHandler(OnCurrentTabWorkspaceChanged);
            _currentWorkspace = null;

            base.OnDeactivate(close);
        }

        private void OnCurrentTabWorkspaceChanged(IWorkspace workspace, object dummy)
        {
            RegisterCurrentWorkspace(workspace);
        }

        /// <summary>
        /// Picks the default bookmark name. It is empty with no workspace and WorkspaceName for
        /// identity display names. Otherwise it is FullDisplayName, replaced by a fixed label for a
        /// canvas workspace whose Bed reports IsEmptyClass.
        /// </summary>
        private void RegisterCurrentWorkspace(IWorkspace workspace)
        {
            _currentWorkspace = workspace;
            var newName = "";
            if (workspace != null)
            {
                if (workspace.ShortDisplayNameType == DisplayNameType.Identity)
                {
                    newName = workspace.WorkspaceName;
                }
                else
                {
                    newName = workspace.FullDisplayName;
                    
                    if (workspace is ICanvasWorkspace cw)
                    {
                        if (cw.Bed?.IsEmptyClass == true)
                        {
                            newName = "Виджеты";
                        }
                    }
                }
            }

            NewName = newName;
            RefreshView();
        }

        protected override bool SideDocument_OnShow()
        {
            // Reads login completion through the concrete Infrastructure type, and that result is
            // what the side-document show check gets.
            return ((Infrastructure)_infr).LoginInfo.IsLoginDone;
        }

        private void PopulateItems()
        {
            // A null page collection yields an empty list rather than an error.
            var ownItems = new List<Item>();
            var ownPages = _infr.DataContext.OwnPageCollection;
            ownPages?.Values.ForEach(dto => ownItems.Add(new Item(this, dto)));

            var foreignItems = new List<Item>();
            var foreignPages = _infr.DataContext.ForeignPageCollection;
            foreignPages?.Values.ForEach(dto => foreignItems.Add(new Item(this, dto)));

            // Sorts by OrderIx, then by Name in the current culture. Example: (5,"C"), (10,"B"),
            // (10,"A") end up as C, A, B.
            ownItems.Sort((it1, it2) =>
            {
                var diff = it1.OrderIx.CompareTo(it2.OrderIx);
                if (diff == 0)
                    diff = string.Compare(it1.Name, it2.Name, StringComparison.CurrentCulture);

                return diff;
            });

            foreignItems.Sort((it1, it2) =>
            {
                var diff = it1.OrderIx.CompareTo(it2.OrderIx);
                if (diff == 0)
                    diff = string.Compare(it1.Name, it2.Name, StringComparison.CurrentCulture);

                return diff;
            });
            
            // Both lists are cleared before refilling, so repeated activation does not duplicate
            // items. The foreign list stays empty when there are no foreign pages.
            _ownItems.Clear();
            _foreignItems.Clear();
            
            _ownItems.AddRange(ownItems);
            if (foreignItems.Count == 0) return;
            _foreignItems.AddRange(foreignItems);
        }

        /// <summary>
        /// The flags are reset only after both saves, so an exception from the page API leaves them
        /// set.
        /// </summary>
        private void EnsureSaveChanges()
        {
            if (_hasChangesOfOrderOwn)
                SaveChangesOfOrderOwn();

            if (_hasChangesOfOrderForeign)
                SaveChangesOfOrderForeign();

            _hasChangesOfOrderOwn = false;
            _hasChangesOfOrderForeign = false;
        }

        private void SaveChangesOfOrderOwn()
        {
            // Renumbers own items in display order in steps of 10 and sends each new index.
            // Example: three items get 10, 20 and 30, and items whose IsMy is false are skipped.
            var orderIx = 0;
            _ownItems.Where(it => it.IsMy).ForEach(it =>
            {
                orderIx += 10;
                it.OrderIx = orderIx;
                Infr.DataContext.PageUpdateApi.UpdateOrderIxForOwn(it.Id, it.OrderIx);
            });
        }

        private void SaveChangesOfOrderForeign()
        {
            var orderIx = 0;
            // Same numbering for the foreign list, counting only items whose IsMy is false and
            // sending them through the foreign update call.
            _foreignItems.Where(it => !it.IsMy).ForEach(it =>
            {
                orderIx += 10;
                it.OrderIx = orderIx;
                Infr.DataContext.PageUpdateApi.UpdateOrderIxForForeign(it.Id, it.OrderIx);
            });
        }
        
        #endregion IBookmarkManagerDocument Members

        public override void RefreshView()
        {
            base.RefreshView();
        }
    }

    /// <summary>The manager an item takes its commands and lists from (either generation).</summary>
    public interface IBookmarkManagerItemOwner
    {
        ICommand ItemUpCommand { get; }
        ICommand ItemDownCommand { get; }
        ICommand ItemOpenInNewTabCommand { get; }
        ICommand ItemRemoveCommand { get; }
        ICommand ItemUpdateCommand { get; }
        ICommand ItemEditCommand { get; }
        BindableCollection<Item> OwnItems { get; }
        BindableCollection<Item> ForeignItems { get; }
    }

    /// <summary>
    /// Bookmark row filled from a PageDto. The parameterless constructor makes a separator with no
    /// owner and no commands.
    /// </summary>
    public class Item : EditableBookmark
    {
        public bool IsSeparator { get; }

        private readonly IBookmarkManagerItemOwner _owner;

        public ICommand RemoveCommand { get; }
        public ICommand UpCommand { get; }
        public ICommand DownCommand { get; }
        public ICommand OpenCommand { get; }
        public ICommand UpdateCommand { get; }
        public ICommand EditCommand { get; }

        public Item()
        {
            IsSeparator = true;
        }

        public Item(IBookmarkManagerItemOwner owner, PageDto dto)
        {
            _owner = owner;
            dto.CopyTo(this);

            // Open from a row always opens in a new tab. Remove, update and edit are given only to
            // own items and stay null for foreign ones.
            UpCommand = _owner.ItemUpCommand;
            DownCommand = _owner.ItemDownCommand;
            OpenCommand = _owner.ItemOpenInNewTabCommand;

            if (IsMy)
            {
                RemoveCommand = _owner.ItemRemoveCommand;
                UpdateCommand = _owner.ItemUpdateCommand;
                EditCommand = _owner.ItemEditCommand;
            }
        }

        public override string ToString()
        {
            return IsSeparator ? "" : Name;
        }

        /// <summary>
        /// True only when the item is not first and the entry above has the same IsMy value.
        /// Example: at index 0, or just below an item of the other kind, it returns false.
        /// </summary>
        public bool CanMoveUp()
        {
            var coll = IsMy ? _owner.OwnItems : _owner.ForeignItems;
            var ix = coll.IndexOf(this);

            if (ix < 1)
                return false;

            return coll[ix - 1].IsMy == IsMy;
        }

        /// <summary>
        /// True unless the item is last or the entry below has a different IsMy value.
        /// </summary>
        public bool CanMoveDown()
        {
            var coll = IsMy ? _owner.OwnItems : _owner.ForeignItems;
            var ix = coll.IndexOf(this);

            if (ix == coll.Count - 1)
                return false;

            return coll[ix + 1].IsMy == IsMy;
        }
    }

    public class ItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SeparatorTemplate { get; set; }
        public DataTemplate RegularTemplate { get; set; }

        /// <summary>
        /// Items choose the separator or regular template by IsSeparator, and any other object
        /// falls back to the base selector.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is Item itm)
            {
                return itm.IsSeparator ? SeparatorTemplate : RegularTemplate;
            }

            return base.SelectTemplate(item, container);
        }
    }

    public class MyListBoxDragDropBehavior : ListBoxDragDropBehavior
    {
        /// <summary>
        /// Whether a drag may start is left to the base list-box behavior.
        /// </summary>
        public override bool CanStartDrag(DragDropState state)
        {
            var item = state.DraggedItems.OfType<RadListBoxItem>()
                .FirstOrDefault();

            return base.CanStartDrag(state);
        }
    }
}
