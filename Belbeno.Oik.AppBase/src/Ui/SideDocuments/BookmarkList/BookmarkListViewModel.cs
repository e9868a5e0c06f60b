/*
 * Side-panel document that lists bookmarks and adds new ones for the current tab workspace. Each
 * activation proposes a name from the current workspace, hides the add dialog and rebuilds
 * Bookmarks. The list holds own pages, then a separator and foreign pages if any exist, each group
 * sorted by OrderIx and then by name. Selecting a bookmark goes through MainExecute into
 * MainExecuteCore, which rebuilds the workspace either in the current holder or with no holder.
 * Infrastructure comes from IoC once MEF imports are satisfied. The view is captured on load so
 * focus can be placed in it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Caliburn.Micro;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Utils;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using Telerik.Windows.Controls;
using Tin.Core;
using Tin.Core.Commands;
using AppBaseNs.DataServices;
using Serilog.Events;

namespace AppBaseNs.Ui.SideDocuments.BookmarkList
{
    [ViewType(typeof(BookmarkListView))]
    [PopupDocument(FactoryId = "BookmarkList", FactoryName = "Закладки", DocumentType = typeof(IBookmarkListDocument))]
    [Export(typeof(IBookmarkListDocument)), PartCreationPolicy(CreationPolicy.NonShared)]
    public class BookmarkListViewModel: Document, IBookmarkListDocument, IPartImportsSatisfiedNotification
    {
        #region Infr

        /// <summary>
        /// Set in OnImportsSatisfied. OnActivate, AddBookmark and the AddItemCommand predicate all
        /// dereference it, so they rely on that callback having run first.
        /// </summary>
        private IInfrastructure _infr;
        public IInfrastructure Infr => _infr;

        #endregion

        #region View

        /// <summary>
        /// Captured in OnViewLoaded. It stays null if the loaded view does not implement
        /// IBookmarkListView; focus setting is then skipped and GetView falls back to the base.
        /// </summary>
        private IBookmarkListView _view;

        #endregion

        #region IsAddDialogVisible

        private bool _isAddDialogVisible;
        public bool IsAddDialogVisible
        {
            get => _isAddDialogVisible;
            set => this.SetPropertyValue(ref _isAddDialogVisible, value, () => IsAddDialogVisible);
        }

        #endregion

        #region NewName

        private string _newName;
        public string NewName
        {
            get => _newName;
            set => this.SetPropertyValue(ref _newName, value, () => NewName);
        }

        #endregion

        #region ToggleAddDialogCommand

        public ICommand ToggleAddDialogCommand { get; }

        private void ToggleAddDialog()
        {
            // Flips visibility. Focus and text selection happen only on the transition to visible,
            // and only if a view has been captured.
            IsAddDialogVisible = !IsAddDialogVisible;
            if (IsAddDialogVisible)
            {
                _view?.SetFocusToNewNameTextBox();
            }
        }

        #endregion

        #region AddItemCommand

        public ICommand AddItemCommand { get; }

        #endregion

        #region Items

        public BindableCollection<Bookmark> Bookmarks { get; } = new BindableCollection<Bookmark>();

        #endregion

        public BookmarkListViewModel()
        {
            ToggleAddDialogCommand = new RelayCommand(p => ToggleAddDialog());
            // Enabled only while a tab workspace is current. AddBookmark repeats the same check
            // before using the workspace.
            AddItemCommand = new RelayCommand(p => AddBookmark(), p => _infr.Shell.CurrentTabWorkspace != null);
        }

        protected override void OnBaseCreated()
        {
            base.OnBaseCreated();

            OverrideViewType(typeof(BookmarkListView));

            DisplayName = "Закладки";
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            _view = view as IBookmarkListView;
        }

        public override object GetView(object context = null)
        {
            // Once a view has been captured, the same control instance is returned instead of
            // asking the base for one.
            return _view ?? base.GetView(context);
        }

        void IPartImportsSatisfiedNotification.OnImportsSatisfied()
        {
            _infr = IoC.Get<IInfrastructure>();
        }

        protected override void OnActivate()
        {
            base.OnActivate();

            // The proposed name is empty when there is no current tab. For the Identity display
            // type it is the workspace name. Otherwise it is the full display name, replaced by a
            // fixed label when the workspace is a canvas whose Bed reports IsEmptyClass.
            var tabWorkspace = _infr.Shell.CurrentTabWorkspace;
            string curName = "";
            if (tabWorkspace != null)
            {
                if (tabWorkspace.ShortDisplayNameType == DisplayNameType.Identity)
                {
                    curName = tabWorkspace.WorkspaceName;
                }
                else
                {
                    curName = tabWorkspace.FullDisplayName;
                    var canvasWorkspace = tabWorkspace as ICanvasWorkspace;
                    if (canvasWorkspace?.Bed?.IsEmptyClass == true)
                    {
                        curName = "Виджеты";
                    }
                }
            }
            NewName = curName;
            // Every activation resets the dialog to hidden and reloads the list, so state from a
            // previous opening does not carry over.
            IsAddDialogVisible = false;

            PopulateBookmarks();
        }

        public void OnBookmarkSelect(Bookmark bookmark)
        {
            // Null and separator rows are ignored, so clicking the separator between groups opens
            // nothing.
            if (bookmark == null || bookmark.IsSeparator)
            {
                return;
            }

            JoLog.Write(LogEventLevel.Information, 99, 10, ()=>$@"OnBookmarkSelect");
            MainExecute(bookmark);
        }

        private void AddBookmark()
        {
            if (_infr.Shell.CurrentTabWorkspace == null)
            {
                return;
            }
            // Adds a page for the current workspace under the current NewName, then hides this
            // document from the side panel.
            _infr.DataContext.PageUpdateApi.Add(_infr.Shell.CurrentTabWorkspace, NewName);
            HideMeInSidePanel();
        }

        protected override void MainExecuteCore(int commandIndex, object parameter)
        {
            // параметр будет типа Bookmark, т.к. строки внутри ListBox
            var bookmark = parameter as Bookmark;
            // Any parameter that is not a Bookmark is ignored.
            if (bookmark == null)
            {
                return;
            }

            // Index 1 replaces the current tab holder with null. Any other index targets the
            // current tab holder.
            var targetWorkspaceHolder = _infr.Shell.CurrentTabWorkspaceHolder;
            if (commandIndex == 1)
            {
                targetWorkspaceHolder = null;
            }
            // 11.10.2024 Иначе по закладкам бралось bed оригинального документа, игнорируя расширения из иных bed-файлов 
            _infr.BuildAndActivateWorkspaceAsync(targetWorkspaceHolder, bookmark.Id, bookmark.XmlContent, bookmark.Name, true, LoadOptions.None);
        }

        private void PopulateBookmarks()
        {
            // Either page collection may be null. A null collection yields an empty group.
            var own = new List<Bookmark>();
            var ownPages = _infr.DataContext.OwnPageCollection;
            if (ownPages != null)
            {
                ownPages.Values.ForEach(dto => own.Add(new Bookmark(this, dto)));
            }

            var foreign = new List<Bookmark>();
            var foreignPages = _infr.DataContext.ForeignPageCollection;
            if (foreignPages != null)
            {
                foreignPages.Values.ForEach(dto => foreign.Add(new Bookmark(this, dto)));
            }

            // Bookmarks sort by OrderIx ascending, with ties broken by Name using current-culture
            // comparison. For example, (1, "B") and (1, "A") give "A" before "B", and both follow
            // (0, "Z").
            own.Sort((it1, it2) =>
            {
                int ret = it1.OrderIx.CompareTo(it2.OrderIx);
                if (ret == 0)
                    ret = string.Compare(it1.Name, it2.Name, StringComparison.CurrentCulture);
                return ret;
            });

            foreign.Sort((it1, it2) =>
            {
                int ret = it1.OrderIx.CompareTo(it2.OrderIx);
                if (ret == 0)
                    ret = string.Compare(it1.Name, it2.Name, StringComparison.CurrentCulture);
                return ret;
            });

            // The list is cleared before refilling, so repeated activations do not duplicate
            // entries.
            Bookmarks.Clear();
            Bookmarks.AddRange(own);
            // The parameterless Bookmark between groups is added only when foreign bookmarks
            // exist. With none, the list ends after the own bookmarks.
            if (foreign.Count == 0)
            {
                return;
            }
            Bookmarks.Add(new Bookmark());
            Bookmarks.AddRange(foreign);
        }
    }
}
