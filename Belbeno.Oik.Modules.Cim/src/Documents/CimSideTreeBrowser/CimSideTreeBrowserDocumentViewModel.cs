/*
 * View model for a side panel that shows the CIM model tree and searches it for equipment. The
 * owning document calls SetOwnerIsScheme or SetOwnerIsOperj. The owner kind drives the copy
 * button's visibility and the binding button's tooltip and icon, and the owner also shows the
 * search toasts. The tree is filled from the infrastructure data context when the view loads and
 * on the first polling activation. Reloading the tree, or changing the search text or options,
 * drops the cached match list. FindNext builds that list lazily and cycles through it, asking the
 * view to show the current match's path.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Cim.Interfaces;

namespace Belbeno.Oik.Modules.Cim.Documents.CimSideTreeBrowser
{
    [RegularDocument(
        FactoryId = FactoryIds.CimSideTreeBrowser,
        DocumentType = typeof(ICimSideTreeBrowserDocument),
        FactoryName = "База данных модели для боковой панели")]
    [Export(typeof(ICimSideTreeBrowserDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class CimSideTreeBrowserDocumentViewModel
        : Document, ICimSideTreeBrowserDocument, IHandle<EventAggregatorCimEquipment>
    {
        private readonly IInfrastructure _infr;
        private readonly IEventAggregator _eventAggregator;

        private SideScreenOwnerType _docOwnerType;

        private SideScreenOwnerType DocOwnerType
        {
            get { return _docOwnerType; }
            set
            {
                if (_docOwnerType == value)
                    return;

                _docOwnerType = value;

                // The button properties are all derived from DocOwnerType, so each one is
                // re-notified whenever it changes.
                NotifyOfPropertyChange(() => IsCopyButtonVisible);
                NotifyOfPropertyChange(() => BindingButtonTooltip);
                NotifyOfPropertyChange(() => BindingButtonIcon);
                NotifyOfPropertyChange(() => DocOwnerType);
            }
        }

        /// <summary>
        /// The copy button is hidden only for the Operj owner; it is shown for Scheme and for the
        /// default enum value.
        /// </summary>
        public bool IsCopyButtonVisible => DocOwnerType != SideScreenOwnerType.Operj;

        /// <summary>
        /// Any owner kind other than Scheme or Operj gets an empty tooltip and a zero char icon.
        /// </summary>
        public string BindingButtonTooltip => DocOwnerType switch
        {
            SideScreenOwnerType.Scheme => "Найти оборудование на схеме",
            SideScreenOwnerType.Operj => "Добавить в запись оперативного журнала",
            _ => string.Empty
        };

        public char BindingButtonIcon => DocOwnerType switch
        {
            SideScreenOwnerType.Scheme => 'a',
            SideScreenOwnerType.Operj => '\u0440',
            _ => (char)0
        };

        public BindableCollection<CimTreeNode> Tree { get; } = [];

        /// <summary>
        /// Cached matches for the current query; an empty list means either not built yet or
        /// nothing found, and index -1 means no match has been shown yet.
        /// </summary>
        private readonly System.Collections.Generic.List<CimEquipmentNode> _searchMatches = [];
        private int _searchMatchIndex = -1;

        private string _searchText;
        public string SearchText
        {
            get => _searchText;
            set
            {
                // The comparison is ordinal, so a change in letter case alone still counts as a
                // change and invalidates the search.
                if (string.Equals(_searchText, value, StringComparison.Ordinal))
                    return;
                _searchText = value;
                OnSearchTextChanged();
                NotifyOfPropertyChange(() => SearchText);
            }
        }

        /// <summary>
        /// Polling is started by the parent document, not by this view model itself.
        /// </summary>
        public override PollingStartApproach PollingStartApproach => PollingStartApproach.ManuallyByParent;

        [ImportingConstructor]
        public CimSideTreeBrowserDocumentViewModel(IInfrastructure infr, IEventAggregator eventAggregator)
        {
            _infr = infr;
            _eventAggregator = eventAggregator;

            DisplayName = "База данных модели";
        }

        public void SetOwnerIsScheme(Document owner)
        {
            DocOwnerType = SideScreenOwnerType.Scheme;
            // One of the two SetOwner methods must run before FindNext, which calls
            // _owner.ShowToast without a null check.
            _owner = owner;
        }

        public void SetOwnerIsOperj(Document owner)
        {
            DocOwnerType = SideScreenOwnerType.Operj;
            _owner = owner;
        }

        private Document _owner;
        private ICimSideTreeBrowserDocumentView _view;
        private bool _isSearchCaseSensitive;
        private bool _isSearchWholeWord;

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            _view = view as ICimSideTreeBrowserDocumentView;

            // The tree can load both here and on the first polling activation; LoadTree clears
            // first, so calling it twice does not duplicate nodes.
            LoadTree();
        }

        protected override void OnPollingActivated(bool isFirst)
        {
            if (isFirst)
            {
                LoadTree();
            }

            // The view model subscribes on every activation and unsubscribes on every
            // deactivation, so it receives equipment messages only while polling is active.
            _eventAggregator.SubscribeOnBackgroundThread(this);
        }

        protected override void OnPollingDeactivated(bool isLast)
        {
            _eventAggregator.Unsubscribe(this);
        }

        private void LoadTree()
        {
            Tree.Clear();
            Tree.AddRange(_infr.DataContext.CimModel.Tree);
            // Cached matches refer to the previous tree contents, so they are dropped after every
            // reload.
            InvalidateSearch();
        }

        public void CopyToClipboard(CimEquipmentNode equipment)
        {
            // The equipment Id's string form is copied; this toast goes through this document,
            // while the search toasts go through _owner.
            Clipboard.SetText(equipment.Id.ToString());
            ShowToast("Идентификатор модели скопирован в буфер обмена");
        }

        public async void UseForQuickBinding(CimEquipmentNode node)
        {
            // The node's Id and Name are published as an EventAggregatorCimEquipment on a
            // background thread; async void means the caller cannot await or observe the result.
            await _eventAggregator.PublishOnBackgroundThreadAsync(new EventAggregatorCimEquipment
                {EquipmentId = node.Id, Name = node.Name});
        }

        private void OnSearchTextChanged()
        {
            InvalidateSearch();
        }
        
        public bool IsSearchCaseSensitive
        {
            get => _isSearchCaseSensitive;
            set
            {
                if (_isSearchCaseSensitive == value)
                    return;
                _isSearchCaseSensitive = value;
                OnIsSearchCaseSensitiveChanged();
                NotifyOfPropertyChange(() => IsSearchCaseSensitive);
            }
        }

        public bool IsSearchWholeWord
        {
            get => _isSearchWholeWord;
            set
            {
                if (_isSearchWholeWord == value)
                    return;
                _isSearchWholeWord = value;
                OnIsSearchWholeWordChanged();
                NotifyOfPropertyChange(() => IsSearchWholeWord);
            }
        }

        private void OnIsSearchCaseSensitiveChanged()
        {
            InvalidateSearch();
        }

        private void OnIsSearchWholeWordChanged()
        {
            InvalidateSearch();
        }

        public void FindNext()
        {
            // The query is trimmed, so null, empty or whitespace-only text gives a toast and
            // leaves the match state untouched.
            var query = SearchText?.Trim();
            if (string.IsNullOrEmpty(query))
            {
                _owner.ShowToast("Введите текст для поиска");
                return;
            }

            // Matches are built only when the cache is empty; any change to the text or options
            // empties it, so the list always reflects the current query. When nothing matches, the
            // list stays empty and every call rebuilds it.
            if (_searchMatches.Count == 0)
            {
                BuildSearchMatches(query);
                _searchMatchIndex = -1;
            }

            if (_searchMatches.Count == 0)
            {
                _owner.ShowToast("Оборудование по поиску не найдено");
                return;
            }

            // The index wraps around: with 3 matches, successive calls move it from -1 to 0, 1, 2,
            // then back to 0.
            _searchMatchIndex = (_searchMatchIndex + 1) % _searchMatches.Count;
            var eq = _searchMatches[_searchMatchIndex];
            // The view gets the path from the match up to the root; if no view is attached yet,
            // nothing is shown but the index still advances.
            _view?.ShowSearchMatch(CimTreeUtil.BuildPathToRoot(eq));
        }

        private void BuildSearchMatches(string query)
        {
            _searchMatches.Clear();
            // The case-sensitivity and whole-word options are read at build time, with Tree as the
            // search root.
            _searchMatches.AddRange(CimTreeUtil.FindMatches(Tree, query, IsSearchCaseSensitive, IsSearchWholeWord));
        }

        private void InvalidateSearch()
        {
            _searchMatches.Clear();
            _searchMatchIndex = -1;
            // Any highlight in the view is cleared too, so a stale match is not left on screen
            // once the search is invalidated.
            _view?.ClearSearchHighlight();
        }

        public Task HandleAsync(EventAggregatorCimEquipment ea, CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }
    }
}
