/*
 * Edits the current user's own lists of TM addresses, split into statuses, analogs and
 * accumulators. On the first polling activation it loads the lists from the database service and
 * selects the one named in the document context. Selecting a list reloads its addresses into the
 * three collections, after their properties are fetched through IOikDataApi. Additions (prompt,
 * clipboard or aggregator event), deletions and sorts write the whole list back with
 * UpdateTmTagListTags, either directly or through a debounce timer driven by CollectionChanged.
 * IsBusy is the shared gate that keeps bulk refills from triggering that timer.
 */
using System.ComponentModel.Composition;
using System.Threading;
using Caliburn.Micro;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.DataServices;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;
using Belbeno.Oik.Modules.TmBrowser.Model;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Tin.Core;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.TmTagListsEditor
{
    [RegularDocument(
        FactoryId = FactoryIds.TmTagListsEditor,
        DocumentType = typeof(ITmTagListsEditorDocument),
        FactoryName = "Редактор пользовательских списков")]
    [Export(typeof(ITmTagListsEditorDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class TmTagListsEditorDocumentViewModel : Document, ITmTagListsEditorDocument, IHandle<EventAggregatorTmAddr>
    {
        /// <summary>
        /// Used only to fetch tag properties and class data for newly created status, analog and
        /// accumulator objects.
        /// </summary>
        private readonly IOikDataApi _api;
        private readonly IInfrastructure _infr;
        private readonly IShell _shell;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Set in OnViewLoaded and null until then, or if the loaded view does not implement the
        /// interface; DeleteSelectedTmTags treats null as an empty selection.
        /// </summary>
        private ITmTagListsEditorDocumentView _view;

        /// <summary>
        /// List id from the incoming TmTagListsContext; LoadLists selects it, and ExitEditMode
        /// hands it back when nothing is selected.
        /// </summary>
        private Guid _initialListId;
        /// <summary>
        /// Not used here except to pass it unchanged back to the list document in ExitEditMode.
        /// </summary>
        private bool _isAutoUpdateOnReturn;
        private TmTagList _selectedList;
        private TmAddr _highlightedTmAddr;
        /// <summary>
        /// Raised for the whole of a list reload or a batch add, so TmTagsCollectionChanged ignores
        /// the changes those operations make. It also rejects further DeleteTmTags and AddTmAddrs
        /// calls while it is set.
        /// </summary>
        private bool _isBusy;
        /// <summary>
        /// Counter bumped by each LoadCurrentListTmTags call, so that a load which finishes after a
        /// newer one started can tell its results are stale.
        /// </summary>
        private int _loadVersion;

        [ImportingConstructor]
        public TmTagListsEditorDocumentViewModel(IOikDataApi api, IInfrastructure infr, IShell shell,
            IEventAggregator eventAggregator)
        {
            _api = api;
            _infr = infr;
            _shell = shell;
            _eventAggregator = eventAggregator;

            DisplayName = "Редактор пользовательских списков";

            // Embedded side tree browser built with the same API and aggregator, and told this
            // editor is its owner. Activation, deactivation and disposal are forwarded to it by
            // hand below.
            TmBrowser = new Documents.TmSideTreeBrowser.TmSideTreeBrowserDocumentViewModel(api, eventAggregator);
            TmBrowser.SetOwnerIsTmTagListsEditor(this);

            // One handler serves all three collections, so an add, remove or move in any of them
            // arms the autosave timer.
            Statuses.CollectionChanged += TmTagsCollectionChanged;
            Analogs.CollectionChanged += TmTagsCollectionChanged;
            Accums.CollectionChanged += TmTagsCollectionChanged;
        }

        /// <summary>
        /// Polling starts on activation, so OnPollingActivated and OnPollingDeactivated follow the
        /// document's activation and deactivation.
        /// </summary>
        public override PollingStartApproach PollingStartApproach => PollingStartApproach.WhenDocumentBeingActivated;

        public override bool IsSystemDocument => true;

        public override bool UseCustomization => true;

        public ITmSideTreeBrowserDocument TmBrowser { get; }

        public TmTagList SelectedList
        {
            get => _selectedList;
            set
            {
                // Equals stops reselecting the same list from reloading its tags. The reload
                // starts before PropertyChanged is raised; it is async void, so the setter returns
                // at its first await.
                if (Equals(_selectedList, value)) return;
                _selectedList = value;
                OnSelectedListChanged();
                OnPropertyChanged(() => SelectedList);
            }
        }

        public TmAddr HighlightedTmAddr
        {
            get => _highlightedTmAddr;
            private set
            {
                // TmAddr is compared with ==, so setting an equal address raises no notification.
                if (_highlightedTmAddr == value) return;
                _highlightedTmAddr = value;
                OnPropertyChanged(() => HighlightedTmAddr);
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                if (_isBusy == value) return;
                _isBusy = value;
                OnPropertyChanged(() => IsBusy);
            }
        }

        public IObservableCollection<TmTagList> Lists { get; } = new BindableCollection<TmTagList>();

        public IObservableCollection<TmStatus> Statuses { get; } = new BindableCollection<TmStatus>();

        public IObservableCollection<TmAnalog> Analogs { get; } = new BindableCollection<TmAnalog>();

        public IObservableCollection<TmAccum> Accums { get; } = new BindableCollection<TmAccum>();

        protected override void OnActivate()
        {
            base.OnActivate();
            // The embedded browser is not activated by the framework, so it is activated along
            // with this document.
            TmBrowser.Activate();
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            _view = view as ITmTagListsEditorDocumentView;
        }

        protected override void OnDeactivate(bool close)
        {
            // The browser is deactivated first, with the same close flag, then the base document.
            TmBrowser.Deactivate(close);
            base.OnDeactivate(close);
        }

        protected override void CustomizeImpl(bool inLoading, DocumentCustomizationPoint point, VarKey? docId, object documentContext)
        {
            // Any other context type, or none, leaves the initial id and the auto-update flag at
            // their defaults.
            if (documentContext is TmTagListsContext tmTagListsContext)
            {
                _initialListId = tmTagListsContext.Id;
                _isAutoUpdateOnReturn = tmTagListsContext.IsAutoUpdateTagsValuesToggled;
            }
        }

        protected override ICustomTools CreateToolsForExportToWorkspaceBar()
        {
            return new TmTagListsEditorTools(this);
        }

        /// <summary>
        /// В случае, если при первой открытии нужен конкретный список, то при возврате он выделяется как был
        /// </summary>
        public void ExitEditMode()
        {
            // Reopens the list document in this tab. The context carries the selected list's id,
            // or the initial id when nothing is selected, plus the auto-update flag received on
            // opening.
            _shell.OpenDocumentInThisTab(TryGetWorkspaceHolder(), VarKeys.TmTagLists,
                documentContext: new TmTagListsContext
                {
                    Id = SelectedList?.Id ?? _initialListId,
                    IsAutoUpdateTagsValuesToggled = _isAutoUpdateOnReturn
                });
        }

        protected override void OnPollingActivated(bool isFirst)
        {
            // Lists are loaded only on the first polling activation; later reactivations keep what
            // is already in Lists.
            if (isFirst)
            {
                LoadLists();
            }

            // Subscribes on every activation and unsubscribes on every deactivation, so address
            // events arrive only while the document is active, on a background thread.
            _eventAggregator.SubscribeOnBackgroundThread(this);
        }

        protected override void OnPollingDeactivated(bool isLast)
        {
            _eventAggregator.Unsubscribe(this);
        }

        #region TmTagLists

        /// <summary>
        /// async void with no try/catch: a failing query leaves IsBusy set and Lists unchanged,
        /// because Clear runs only after the await.
        /// </summary>
        private async void LoadLists()
        {
            IsBusy = true;
            List<TmTagListDto> lists = await _infr.DbService.GetOwnTmTagLists();

            Lists.Clear();
            Lists.AddRange(lists.Select(dto => dto.MapToEntity()));

            // Picks the list whose id matches the initial id. If none matches, the current
            // selection stays, which is null right after opening.
            SelectedList = Lists.FirstOrDefault(list => list.Id == _initialListId) ?? SelectedList;
            IsBusy = false;
        }

        private async void OnSelectedListChanged()
        {
            // Clearing the selection loads nothing, so the collections keep the previous list's
            // tags.
            if (SelectedList is null)
            {
                return;
            }

            await LoadCurrentListTmTags();
        }

        public async void AddList()
        {
            string name = string.Empty;
            bool isPublic = false;

            // The prompt reports the entered name and the toggle state through the two callbacks.
            // It returns false on cancel, and then nothing is created.
            if (!await GetRelevantModalService()
                .TryPromptWithExtraToggleAsync(result => name = result,
                    extraResult => isPublic = extraResult,
                    "Наименование списка",
                    "Общий доступ для всех пользователей",
                    okButtonContent: "Добавить список"))
            {
                return;
            }

            try
            {
                // The new list is appended locally and selected only after the service returns it;
                // selecting it triggers a tag load for it.
                TmTagList addedList = (await _infr.DbService.AddTmTagList(name, isPublic, null)).MapToEntity();
                Lists.Add(addedList);
                SelectedList = addedList;
            }
            catch (Exception ex)
            {
                ShowToastError(ex.Message);
            }
        }

        public async void UpdateListInfo(TmTagList list)
        {
            string name = string.Empty;
            bool isPublic = false;

            // The list's current visibility and name are passed into the prompt along with the
            // button caption.
            if (!await GetRelevantModalService()
                .TryPromptWithExtraToggleAsync(result => name = result,
                    extraResult => isPublic = extraResult,
                    "Наименование списка",
                    "Общий доступ для всех пользователей",
                    list.IsPublic,
                    "Изменить список",
                    list.Name))
            {
                return;
            }

            try
            {
                // The local object is renamed only after the database update succeeds, so a failed
                // update leaves the displayed values unchanged.
                await _infr.DbService.UpdateTmTagListInfo(list.Id, name, isPublic);
                list.Name = name;
                list.IsPublic = isPublic;
            }
            catch (Exception ex)
            {
                ShowToastError(ex.Message);
            }
        }

        public async void DeleteList(TmTagList list)
        {
            IReadOnlyCollection<SchemeBindingDto> schemeBindings;
            try
            {
                // Bindings are looked up first so the confirmation can state their count; if the
                // lookup fails, nothing is asked or deleted.
                schemeBindings = await _infr.DbService.FindTmTagListBindings(list.Id);
            }
            catch (Exception ex)
            {
                ShowToastError(ex.Message);
                return;
            }
            if (schemeBindings.Count > 0)
            {
                if (!await GetRelevantModalService()
                    .ConfirmAsync($"Подтвердите удаление списка \"{list.Name}\". Он участвует в привязках к схемам: {schemeBindings.Count}, они также будут удалены", "Удалить список"))
                {
                    return;
                }
            }
            else
            {
                if (!await GetRelevantModalService().ConfirmAsync(@$"Подтвердите удаление списка ""{list.Name}""", "Удалить список"))
                {
                    return;
                }
            }

            try
            {
                // The list is deleted first. Each scheme binding is then deleted and its removal
                // published one at a time, and the entry leaves Lists only after all of these
                // succeed.
                await _infr.DbService.DeleteTmTagList(list.Id);
                foreach (SchemeBindingDto binding in schemeBindings)
                {
                    await _infr.DbService.DeleteBinding(binding.Id);
                    await _infr.MqService.PublishBindingRemoved(binding.MapToEntity());
                }
                Lists.Remove(list);
            }
            catch (Exception ex)
            {
                ShowToastError(ex.Message);
            }
        }

        private async Task LoadCurrentListTmTags()
        {
            // Notifications are switched off before clearing, so neither the UI nor the autosave
            // handler sees the intermediate empty state.
            IsBusy = true;
            int loadVersion = ++_loadVersion;
            Statuses.IsNotifying = false;
            Analogs.IsNotifying = false;
            Accums.IsNotifying = false;
            Statuses.Clear();
            Analogs.Clear();
            Accums.Clear();

            (List<TmAddr> statusAddresses, List<TmAddr> analogAddresses, List<TmAddr> accumAddresses) = await _infr.DbService.GetTmTagListTags(SelectedList.Id);
            List<TmStatus> statuses = statusAddresses.Select(addr => new TmStatus(addr)).ToList();
            List<TmAnalog> analogs = analogAddresses.Select(addr => new TmAnalog(addr)).ToList();
            List<TmAccum> accums = accumAddresses.Select(addr => new TmAccum(addr)).ToList();

            await Task.WhenAll(
                _api.UpdateStatusesPropertiesAndClassData(statuses.ToDictionary(t => t.TmAddr.ToTma()), PreferApi.None),
                _api.UpdateAnalogsPropertiesAndClassData(analogs.ToDictionary(t => t.TmAddr.ToTma()), PreferApi.None),
                _api.UpdateAccumsPropertiesAndClassData(accums.ToDictionary(t => t.TmAddr.ToTma()), PreferApi.None)
            );

            // A newer load has started meanwhile and will fill the collections itself.
            if (loadVersion != _loadVersion)
            {
                return;
            }

            // The fetched objects are added while notifications are still off; Refresh then
            // publishes each collection once. IsBusy is still set, so the handler ignores that
            // Reset anyway.
            Statuses.AddRange(statuses);
            Analogs.AddRange(analogs);
            Accums.AddRange(accums);

            Statuses.IsNotifying = true;
            Analogs.IsNotifying = true;
            Accums.IsNotifying = true;
            Statuses.Refresh();
            Analogs.Refresh();
            Accums.Refresh();
            IsBusy = false;
        }

        public async void AddTmAddr()
        {
            List<TmAddr>? tmAddrList = null;
            // TmType.None is passed as the address type, and the callback receives a list of
            // addresses. A cancelled prompt adds nothing.
            if (!await GetRelevantModalService()
                .TryPromptTmAddrOrListAsync(result => tmAddrList = result,
                    TmType.None,
                    "Введите ТМ-адрес телепараметра",
                    okButtonContent: "Добавить в список"))
            {
                return;
            }

            await AddTmAddrs(tmAddrList);
        }

        public async void AddTmAddrFromClipboard()
        {
            // Clipboard text must parse as a single address of some concrete type; anything else,
            // including a typeless address, only shows a toast.
            if (!TmAddr.TryParse(System.Windows.Clipboard.GetText(), out TmAddr tmAddr) || tmAddr.Type == TmType.None)
            {
                ShowToast("Буфер обмена не содержит ТМ-адрес");
                return;
            }

            await AddTmAddrs([tmAddr]);
        }

        public async void SortTmTagsByName()
        {
            if (!await GetRelevantModalService().ConfirmAsync("Телепараметры из списка будут отсортированы по наименованию, текущий порядок будет потерян", "Подтвердить сортировку"))
            {
                return;
            }

            // Reordering happens with notifications off. The single Reset that Refresh raises is
            // not an Add, Remove or Move, so the debounce timer stays idle and the new order is
            // saved explicitly at the end.
            Statuses.IsNotifying = false;
            Analogs.IsNotifying = false;
            Accums.IsNotifying = false;

            List<TmStatus> statuses = Statuses.ToList();
            Statuses.Clear();
            // OrderBy is a stable sort, so tags with equal names keep their current relative
            // order.
            Statuses.AddRange(statuses.OrderBy(tm => tm.Name));
            
            List<TmAnalog> analogs = Analogs.ToList();
            Analogs.Clear();
            Analogs.AddRange(analogs.OrderBy(tm => tm.Name));

            List<TmAccum> accums = Accums.ToList();
            Accums.Clear();
            Accums.AddRange(accums.OrderBy(tm => tm.Name));

            Statuses.IsNotifying = true;
            Analogs.IsNotifying = true;
            Accums.IsNotifying = true;
            Statuses.Refresh();
            Analogs.Refresh();
            Accums.Refresh();

            await SaveCurrentListTmTags();
        }

        public async void SortTmTagsByTmAddr()
        {
            if (!await GetRelevantModalService().ConfirmAsync("Телепараметры из списка будут отсортированы по ТМ-адресам, текущий порядок будет потерян", "Подтвердить сортировку"))
            {
                return;
            }

            // Same flow as SortTmTagsByName, but keyed on TmAddr, using its default ordering.
            Statuses.IsNotifying = false;
            Analogs.IsNotifying = false;
            Accums.IsNotifying = false;

            List<TmStatus> statuses = Statuses.ToList();
            Statuses.Clear();
            Statuses.AddRange(statuses.OrderBy(tm => tm.TmAddr));

            List<TmAnalog> analogs = Analogs.ToList();
            Analogs.Clear();
            Analogs.AddRange(analogs.OrderBy(tm => tm.TmAddr));

            List<TmAccum> accums = Accums.ToList();
            Accums.Clear();
            Accums.AddRange(accums.OrderBy(tm => tm.TmAddr));

            Statuses.IsNotifying = true;
            Analogs.IsNotifying = true;
            Accums.IsNotifying = true;
            Statuses.Refresh();
            Analogs.Refresh();
            Accums.Refresh();

            await SaveCurrentListTmTags();
        }

        public async void DeleteTmTag(TmTag tmTag)
        {
            await DeleteTmTags([tmTag]);
        }

        public async void DeleteSelectedTmTags()
        {
            // With no view yet, an empty array is passed and the no-selection toast is shown.
            await DeleteTmTags(_view?.GetSelectedTmTags() ?? Array.Empty<TmTag>());
        }

        public async Task DeleteTmTags(IReadOnlyCollection<TmTag> tmTags)
        {
            // Silently ignored while a load or a batch add is running.
            if (IsBusy)
            {
                return;
            }

            if (tmTags is null || tmTags.Count == 0)
            {
                ShowToast("Не выбран ни один телепараметр");
                return;
            }

            // The prompt names the tag for a single deletion; for several it shows the count with
            // the Russian plural form that PluralUtil picks for it.
            if (!await GetRelevantModalService()
                .ConfirmAsync(tmTags.Count == 1
                    ? "Подтвердите удаление из списка \"" + tmTags.First().Name + "\""
                    : $"Подтвердите удаление из списка: {tmTags.Count} {PluralUtil.GetDeclension(tmTags.Count, "телепараметр", "телепараметра", "телепараметров")}",
                "Удалить из списка"))
            {
                return;
            }

            // Removals happen with notifications on and IsBusy false, so each Remove arms the
            // debounce timer; saving happens there rather than here.
            foreach (TmTag tmTag in tmTags)
            {
                // Each tag goes to the collection matching its runtime type; a tag of any other
                // type is skipped.
                switch (tmTag)
                {
                    case TmStatus tm:
                        Statuses.Remove(tm);
                        break;
                    case TmAnalog tm:
                        Analogs.Remove(tm);
                        break;
                    case TmAccum tm:
                        Accums.Remove(tm);
                        break;
                }
            }
        }

        private async Task SaveCurrentListTmTags(string toastMessage = "Изменения пользовательского списка сохранены")
        {
            try
            {
                // The projections are lazy and are enumerated by the service call, so they reflect
                // the collections' contents at that moment. The whole list is written with the
                // current order.
                IEnumerable<TmAddr> statusTmAddrs = Statuses.Select(tm => tm.TmAddr);
                IEnumerable<TmAddr> analogTmAddrs = Analogs.Select(tm => tm.TmAddr);
                IEnumerable<TmAddr> accumTmAddrs = Accums.Select(tm => tm.TmAddr);

                // Assumes a list is selected; SelectedList.Id is read without a null check.
                await _infr.DbService.UpdateTmTagListTags(SelectedList.Id, statusTmAddrs, analogTmAddrs, accumTmAddrs);
                ShowToast(toastMessage);
            }
            catch (Exception ex)
            {
                ShowToastError(ex.Message);
            }
        }

        private async Task AddTmAddrs(IReadOnlyCollection<TmAddr> tmAddrs)
        {
            // Busy state, null or empty input all return without any toast.
            if (IsBusy || tmAddrs is null || tmAddrs.Count == 0)
            {
                return;
            }
            if (SelectedList is null)
            {
                ShowToastError("Не выбран пользовательский список для добавления");
                return;
            }

            // The set starts with every address already in the list. Add also rejects repeats
            // within the input itself: with S1 in the list and input [S1, A2, A2], only one analog
            // is added and alreadyInListCount is 3 - 1 = 2.
            var tmAddrSet = new HashSet<TmAddr>();
            tmAddrSet.UnionWith(Statuses.Select(tm => tm.TmAddr));
            tmAddrSet.UnionWith(Analogs.Select(tm => tm.TmAddr));
            tmAddrSet.UnionWith(Accums.Select(tm => tm.TmAddr));

            var statuses = new List<TmStatus>();
            var analogs = new List<TmAnalog>();
            var accums = new List<TmAccum>();
            foreach (TmAddr tmAddr in tmAddrs)
            {
                if (!tmAddrSet.Add(tmAddr)) // TmAddr реализует IEquatable, возвращает true, если такое значение не найдено
                {
                    continue;
                }

                // Only status, analog and accumulator types are added. Any other type is neither
                // added nor counted in addedCount, so it ends up in alreadyInListCount.
                switch (tmAddr.Type)
                {
                    case TmType.S:
                        statuses.Add(new TmStatus(tmAddr));
                        break;
                    case TmType.A:
                        analogs.Add(new TmAnalog(tmAddr));
                        break;
                    case TmType.C:
                        accums.Add(new TmAccum(tmAddr));
                        break;
                }
            }
            int addedCount = statuses.Count + analogs.Count + accums.Count;

            if (addedCount == 0)
            {
                ShowToast(tmAddrs.Count == 1 
                    ? $"Пользовательский список уже содержит адрес {tmAddrs.First()}"  
                    : $"Все адреса уже есть в списке: {tmAddrs.Count}");
                return;
            }

            // IsBusy is set before the AddRange calls, so the handler ignores these additions; the
            // save at the end persists them instead.
            IsBusy = true;
            try
            {
                if (statuses.Count > 0)
                {
                    // Properties are fetched before each group is added, so the rows appear
                    // already filled. If a later group fails, the earlier groups stay in the
                    // collections but are not saved here.
                    await _api.UpdateTagsPropertiesAndClassData(statuses, PreferApi.None);
                    Statuses.AddRange(statuses);
                }
                if (analogs.Count > 0)
                {
                    await _api.UpdateTagsPropertiesAndClassData(analogs, PreferApi.None);
                    Analogs.AddRange(analogs);
                }
                if (accums.Count > 0)
                {
                    await _api.UpdateTagsPropertiesAndClassData(accums, PreferApi.None);
                    Accums.AddRange(accums);
                }
            }
            catch (Exception ex)
            {
                ShowToastError(ex.Message);
                return;
            }
            finally
            {
                IsBusy = false;
            }

            // Clears any flag left by a pending edit, because the direct save below writes the
            // full current contents anyway, so the timer need not save again.
            _hasUnsavedChanges = false;

            int alreadyInListCount = tmAddrs.Count - addedCount;
            await SaveCurrentListTmTags(alreadyInListCount > 0
                ? $"Добавлено в список: {addedCount}, уже было в списке: {alreadyInListCount}"
                : $"Добавлено в список: {addedCount}");
        }

        public Task HandleAsync(EventAggregatorTmAddr ea, CancellationToken cancellationToken)
        {
            // Highlights the incoming address even when AddTmAddrs later rejects it as already
            // present, or returns because the editor is busy.
            HighlightedTmAddr = ea.TmAddr;
            return AddTmAddrs([ea.TmAddr]);
        }

        /// <summary>
        /// Обзёрвер изменений в коллекциях телепараметров подписывается на Statuses/Analogs/Accums.CollectionChanged
        /// </summary>
        private void TmTagsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Changes made during reloads and batch adds are ignored; those paths save, or are
            // restored from the database, themselves.
            if (IsBusy)
            {
                return;
            }

            // Replace and Reset are not handled, so Refresh calls do not arm the timer.
            if (e.Action is NotifyCollectionChangedAction.Add or NotifyCollectionChangedAction.Remove
                or NotifyCollectionChangedAction.Move)
            {
                RunCollectionChangedTimer();
            }
        }

        /// <summary>
        /// Non-null only while a debounce loop is running; it serves as the guard against starting
        /// a second loop.
        /// </summary>
        private PeriodicTimer _collectionChangedTimer;
        private bool _hasUnsavedChanges;

        /// <summary>
        /// Debounced autosave: the first change starts a 500 ms periodic timer, and later changes
        /// only set the flag. Each tick saves if the flag is set and is skipped while busy. A tick
        /// with no new changes ends the loop. Example: deletions at 0 ms and 300 ms cause one save
        /// at the 500 ms tick, and the loop ends at 1000 ms.
        /// </summary>
        private async void RunCollectionChangedTimer()
        {
            _hasUnsavedChanges = true;
            if (_collectionChangedTimer != null)
            {
                return;
            }
            _collectionChangedTimer = new PeriodicTimer(TimeSpan.FromMilliseconds(500));

            while (await _collectionChangedTimer.WaitForNextTickAsync())
            {
                if (IsBusy)
                {
                    continue;
                }
                if (!_hasUnsavedChanges)
                {
                    break;
                }
                // The flag is cleared before the save is awaited, so a change made during the save
                // triggers another save on a later tick.
                _hasUnsavedChanges = false;
                await SaveCurrentListTmTags();
            }

            // After disposal in ReleaseManagedResources, WaitForNextTickAsync returns false and
            // the field may already be null, hence the null-conditional.
            _collectionChangedTimer?.Dispose();
            _collectionChangedTimer = null;
        }

        protected override void ReleaseManagedResources()
        {
            // Disposing the timer makes any pending tick wait return false, ending the autosave
            // loop without a further save.
            _collectionChangedTimer?.Dispose();
            _collectionChangedTimer = null;

            // The embedded browser is finally disposed here because this document created it.
            TmBrowser?.FinalDispose();

            base.ReleaseManagedResources();
        }
        #endregion
    }
}
