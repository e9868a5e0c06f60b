/*
 * Backs the model database browser document. On the first polling activation it loads the model
 * tree from the infrastructure data context, and through CimService it loads the voltage and
 * ground topology sources, sorted by affected equipment count. FindNext builds a match list once
 * per query and then cycles through it, asking the loaded view to expand the path to each match
 * and select it. Changing the search text, the case option or the whole-word option, or reloading,
 * discards the match list and clears the highlight, so the next FindNext rebuilds it. F3, Alt+C
 * and Alt+W drive the search through relay commands created in the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.UiBlocks.HotKeys;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Cim.Interfaces;
using Belbeno.Oik.Modules.Cim.Services;
using JetBrains.Annotations;
using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.Cim.Documents.CimTreeBrowser
{
    [UsedImplicitly]
    [RegularDocument(
        FactoryId = FactoryIds.CimTreeBrowser,
        FactoryName = "База данных модели",
        DocumentType = typeof(ICimTreeBrowserDocument),
        IconKey = "|TabTmTree")]
    [Export(typeof(ICimTreeBrowserDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class CimTreeBrowserDocumentViewModel : Document, ICimTreeBrowserDocument
    {
        #region ...private fields...
        private bool _isBusy;
        private string _serchText;
        private bool _isSearchCaseSensitive;
        private bool _isSearchWholeWord;
        private ICommand _findNextCommand;
        private ICommand _toggleIsSearchCaseSensitiveCommand;
        private ICommand _toggleIsSearchWholeWordCommand;
        private readonly IInfrastructure _infr;
        private readonly IShell _shell;
        private readonly CimService _cimService;
        private ICimTreeBrowserDocumentView _view;
        #endregion

        #region ...properties...
        public override PollingStartApproach PollingStartApproach => PollingStartApproach.AfterTransitionToSteadyView;
        public BindableCollection<CimTreeNode> Tree { get; } = new BindableCollection<CimTreeNode>();
        public BindableCollection<CimTopologySource> VoltageSources { get; } = new BindableCollection<CimTopologySource>();
        public BindableCollection<CimTopologySource> GroundSources { get; } = new BindableCollection<CimTopologySource>();
        /// <summary>
        /// Matches for the current query and options. It is emptied whenever any of these changes,
        /// and that empty state is what tells FindNext to rebuild it.
        /// </summary>
        private readonly List<CimEquipmentNode> _searchMatches = new List<CimEquipmentNode>();
        /// <summary>
        /// -1 means no match has been shown yet; FindNext increments before indexing, so the first
        /// match shown is index 0.
        /// </summary>
        private int _searchMatchIndex = -1;
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            private set
            {
                // Setting an equal value returns early, so a no-op set raises no PropertyChanged;
                // the other setters below follow the same rule.
                if (_isBusy == value)
                    return;
                _isBusy = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsBusy)));
            }
        }

        public string SearchText
        {
            get
            {
                return _serchText;
            }
            set
            {
                // The comparison is ordinal, so a change only in letter case still counts as new
                // text and resets the search.
                if (string.Equals(_serchText, value, StringComparison.Ordinal))
                    return;
                _serchText = value;
                // Invalidation runs before the change notification, so anything reacting to the
                // notification already sees a cleared match list.
                OnSearchTextChanged();
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SearchText)));
            }
        }

        public bool IsSearchCaseSensitive
        {
            get
            {
                return _isSearchCaseSensitive;
            }
            set
            {
                if (_isSearchCaseSensitive == value)
                    return;
                _isSearchCaseSensitive = value;
                OnIsSearchCaseSensitiveChanged();
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSearchCaseSensitive)));
            }
        }

        public bool IsSearchWholeWord
        {
            get
            {
                return _isSearchWholeWord;
            }
            set
            {
                if (_isSearchWholeWord == value)
                    return;
                _isSearchWholeWord = value;
                OnIsSearchWholeWordChanged();
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSearchWholeWord)));
            }
        }

        /// <summary>
        /// These commands are private and are read only by CreateHotKeys.
        /// </summary>
        private ICommand FindNextCommand
        {
            get
            {
                return _findNextCommand;
            }
            set
            {
                if (Equals(_findNextCommand, value))
                    return;
                _findNextCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FindNextCommand)));
            }
        }

        private ICommand ToggleIsSearchCaseSensitiveCommand
        {
            get
            {
                return _toggleIsSearchCaseSensitiveCommand;
            }
            set
            {
                if (Equals(_toggleIsSearchCaseSensitiveCommand, value))
                    return;
                _toggleIsSearchCaseSensitiveCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ToggleIsSearchCaseSensitiveCommand)));
            }
        }

        private ICommand ToggleIsSearchWholeWordCommand
        {
            get
            {
                return _toggleIsSearchWholeWordCommand;
            }
            set
            {
                if (Equals(_toggleIsSearchWholeWordCommand, value))
                    return;
                _toggleIsSearchWholeWordCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ToggleIsSearchWholeWordCommand)));
            }
        }
        #endregion

        #region ...constructor...
        [ImportingConstructor]
        public CimTreeBrowserDocumentViewModel(IInfrastructure infr, IShell shell, CimService cimService)
        {
            _infr = infr;
            _shell = shell;
            _cimService = cimService;
            DisplayName = "База данных модели";

            // Creating the commands here means CreateHotKeys finds them already set.
            RegisterHotKeysCommands();
        }
        #endregion

        #region ...protected methods...
        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            // This is null if the loaded view does not implement ICimTreeBrowserDocumentView, in
            // which case the search calls through ?. do nothing.
            _view = view as ICimTreeBrowserDocumentView;
        }

        protected override void OnPollingActivated(bool isFirst)
        {
            // Only the first activation loads data; later activations keep the existing tree and
            // sources.
            if (isFirst)
                Update();
        }
        #endregion

        #region ...public methods...
        public async void Update()
        {
            // IsBusy stays true across the awaited source request; the tree is filled
            // synchronously before that request.
            IsBusy = true;
            UpdateTree();
            await UpdateTopologySources();
            // The tree was just replaced, so cached matches would point at old nodes and must be
            // dropped.
            InvalidateSearch();
            IsBusy = false;
        }

        private void UpdateTree()
        {
            Tree.Clear();
            Tree.AddRange(_infr.DataContext.CimModel.Tree);
        }

        /// <summary>
        /// Запрашивает у задачи напряжения топологию источников напряжения и заземления
        /// </summary>
        private async Task UpdateTopologySources()
        {
            // Both lists are cleared before the request, so after a failure they stay empty rather
            // than showing stale sources.
            VoltageSources.Clear();
            GroundSources.Clear();

            try
            {
                var (voltageSources, groundSources) = await _cimService.GetTopologySources();
                // Sources affecting the most equipment come first; for example, counts 3, 12 and 7
                // are shown as 12, 7, 3.
                VoltageSources.AddRange(voltageSources.OrderByDescending(s => s.AffectedEquipmentCount));
                GroundSources.AddRange(groundSources.OrderByDescending(s => s.AffectedEquipmentCount));
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Ошибка загрузки источников напряжения и заземления");
                ShowToastError($"Ошибка загрузки источников напряжения и заземления: {ex.Message}");
            }
        }

        /// <summary>
        /// Открывает мнемосхему оборудования или подстанции
        /// </summary>
        public async void OpenScheme(object item)
        {
            switch (item)
            {
                // The when-guard passes a substation whose SchemeId is null on to the following
                // cases; an item that matches no case opens nothing.
                case CimSubstationNode substation when substation.SchemeId != null:
                    await _shell.OpenScheme(DocumentOpenOptions.NewTab(), (int)substation.SchemeId);
                    break;
                case CimEquipmentNode equipment:
                    await _shell.OpenScheme(DocumentOpenOptions.NewTab(), equipment.Id);
                    break;
                case CimTopologySource source:
                    await _shell.OpenScheme(DocumentOpenOptions.NewTab(), source.Equipment.Id);
                    break;
            }
        }

        /// <summary>
        /// Копирует идентификатор выбранного оборудования
        /// </summary>
        /// <param name="equipment">Оборудование</param>
        public void CopyToClipboard(CimEquipmentNode equipment)
        {
            // The identifier is copied as its ToString text.
            Clipboard.SetText(equipment.Id.ToString());
            ShowToast("Идентификатор модели скопирован в буфер обмена");
        }
        #endregion

        #region ...поиск…
        private void OnSearchTextChanged()
        {
            InvalidateSearch();
        }

        private void OnIsSearchCaseSensitiveChanged()
        {
            InvalidateSearch();
        }

        private void OnIsSearchWholeWordChanged()
        {
            InvalidateSearch();
        }

        private void InvalidateSearch()
        {
            // Clearing the list and resetting the index together make the next FindNext search
            // again from the first match.
            _searchMatches.Clear();
            _searchMatchIndex = -1;
            _view?.ClearSearchHighlight();
        }

        public void FindNext()
        {
            // The text is trimmed, so surrounding spaces neither affect matching nor count as
            // text; null or whitespace-only text only shows a prompt.
            string text = SearchText?.Trim();
            if (String.IsNullOrEmpty(text))
            {
                ShowToast("Введите текст для поиска");
                return;
            }
            // Matches are built only when the list is empty, which happens after an invalidation
            // or when the last build found nothing; otherwise the cached list is reused.
            if (_searchMatches.Count == 0)
            {
                BuildSearchMatches(text);
                // The index is reset so the increment below lands on the first match.
                _searchMatchIndex = -1;
            }
            // An empty result leaves the list empty, so the next FindNext searches again.
            if (_searchMatches.Count == 0)
            {
                ShowToast("Оборудование по поиску не найдено");
                return;
            }
            // The index wraps around: with 3 matches and index 2, (2 + 1) % 3 gives 0, so repeated
            // F3 presses cycle back to the first match.
            _searchMatchIndex = (_searchMatchIndex + 1) % _searchMatches.Count;
            CimEquipmentNode match = _searchMatches[_searchMatchIndex];
            // The view treats the first element of the path as a top-level tree item. If no view
            // is attached, the index still advances.
            _view?.ShowSearchMatch(CimTreeUtil.BuildPathToRoot(match));
        }

        private void BuildSearchMatches(string query)
        {
            _searchMatches.Clear();
            // The search runs over the displayed Tree collection with the current options, so its
            // results reflect the last Update.
            _searchMatches.AddRange(CimTreeUtil.FindMatches(Tree, query, IsSearchCaseSensitive, IsSearchWholeWord));
        }

        /// <summary>
        /// F3 steps through the matches, while Alt+C and Alt+W flip the options; each flip clears
        /// the current matches through the property setters.
        /// </summary>
        protected override IList<HotKeyPresentation> CreateHotKeys()
        {
            return new List<HotKeyPresentation>
            {
                HotKeyPresentation.Create(Key.F3, FindNextCommand, "Найти текст далее", 101),
                HotKeyPresentation.CreateWithAlt(Key.C, ToggleIsSearchCaseSensitiveCommand, "Искать с учетом регистра", 102),
                HotKeyPresentation.CreateWithAlt(Key.W, ToggleIsSearchWholeWordCommand, "Искать только слово целиком", 103)
            };
        }

        private void ToggleIsSearchCaseSensitive()
        {
            IsSearchCaseSensitive = !IsSearchCaseSensitive;
        }

        private void ToggleIsSearchWholeWord()
        {
            IsSearchWholeWord = !IsSearchWholeWord;
        }

        private void RegisterHotKeysCommands()
        {
            FindNextCommand = new RelayCommand(_ => FindNext());
            ToggleIsSearchCaseSensitiveCommand = new RelayCommand(_ => ToggleIsSearchCaseSensitive());
            ToggleIsSearchWholeWordCommand = new RelayCommand(_ => ToggleIsSearchWholeWord());
        }
        #endregion

        protected override ICustomTools CreateToolsForExportToWorkspaceBar()
        {
            // Supplies the workspace bar tool panel, which is bound to this view model.
            return new CimTreeBrowserTools(this);
        }
    }
}
