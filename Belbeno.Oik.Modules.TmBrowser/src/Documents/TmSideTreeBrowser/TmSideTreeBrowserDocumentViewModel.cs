/*
 * Drives a side-panel drill-down of the telemetry tree: first the channels, then the RTUs of the
 * chosen channel, then the status, analog or accumulator tags of the chosen RTU, one kind at a
 * time. Setting SelectedChannel, SelectedRtu or a kind checkbox calls the matching loader. That
 * loader switches Stage, clears the lists and refills them from IOikDataApi. The owner given to a
 * SetOwnerIs method sets the binding button's text and icon and shows clipboard toasts. While
 * polling is active, the instance is subscribed to EventAggregatorTmAddr messages, so every
 * published address becomes HighlightedTmAddr.
 */
using Caliburn.Micro;
using AppBaseNs.DataServices;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Tm.Interfaces;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.TmSideTreeBrowser {

    /// <summary>
    /// NonShared makes MEF create a separate instance for each import, so each owner gets its own
    /// selection state.
    /// </summary>
    [RegularDocument(FactoryId = FactoryIds.TmSideTreeBrowser,
        FactoryName = "База телеметрии для боковой панели",
        DocumentType = typeof(ITmSideTreeBrowserDocument))]
    [Export(typeof(ITmSideTreeBrowserDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class TmSideTreeBrowserDocumentViewModel : Document, ITmSideTreeBrowserDocument, IHandle<EventAggregatorTmAddr> {

        readonly IOikDataApi _api;
        readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Only the SetOwnerIs methods set this field, and CopyTmAddrToClipboard dereferences it
        /// without a check, so one of those methods has to run first.
        /// </summary>
        IDocument? _owner;

        public override PollingStartApproach PollingStartApproach => PollingStartApproach.FirstActivation;

        public TmChannel? SelectedChannel {
            get => _selectedChannel;
            set {
                if (Equals(_selectedChannel, value)) {
                    return;
                }

                // The field is assigned before the handler runs, so the loader reads the new
                // channel. The equality check above keeps a reselected channel from loading again.
                _selectedChannel = value;
                OnSelectedChannelChanged();
                OnPropertyChanged(nameof(SelectedChannel));
            }
        }
        TmChannel? _selectedChannel;

        public TmRtu? SelectedRtu {
            get => _selectedRtu;
            set {
                if (Equals(_selectedRtu, value)) {
                    return;
                }

                // This is assigned before OnSelectedRtuChanged runs, so LoadTags reads the new
                // RTU.
                _selectedRtu = value;
                OnSelectedRtuChanged();
                OnPropertyChanged(nameof(SelectedRtu));
            }
        }
        TmRtu? _selectedRtu;

        /// <summary>
        /// Bumped by each LoadTags call; a fetch whose number is no longer current adds nothing.
        /// </summary>
        int _loadTagsVersion;

        public bool IsStatusesChecked {
            get => _isStatusesChecked;
            set {
                if (_isStatusesChecked == value) {
                    return;
                }

                // The flag is assigned before the handler runs, so LoadTags checks the new value.
                // The handler acts only on true, so unchecking leaves no kind selected and reloads
                // nothing.
                _isStatusesChecked = value;
                OnIsStatusesCheckedChanged();
                OnPropertyChanged(nameof(IsStatusesChecked));
            }
        }
        bool _isStatusesChecked = true;

        public bool IsStatusesAvailable {
            get => _isStatusesAvailable;
            // Only SetOwnerIsSimpleGraph uses the private setters of the Is…Available flags. It
            // turns accumulators off, and IsAnalogsAvailable is never changed from true.
            private set {
                if (_isStatusesAvailable == value) {
                    return;
                }

                _isStatusesAvailable = value;
                OnPropertyChanged(nameof(IsStatusesAvailable));
            }
        }
        bool _isStatusesAvailable = true;

        public bool IsAnalogsChecked {
            get => _isAnalogsChecked;
            set {
                if (_isAnalogsChecked == value) {
                    return;
                }

                _isAnalogsChecked = value;
                OnIsAnalogsCheckedChanged();
                OnPropertyChanged(nameof(IsAnalogsChecked));
            }
        }
        bool _isAnalogsChecked;

        public bool IsAnalogsAvailable {
            get => _isAnalogsAvailable;
            private set {
                if (_isAnalogsAvailable == value) {
                    return;
                }

                _isAnalogsAvailable = value;
                OnPropertyChanged(nameof(IsAnalogsAvailable));
            }
        }
        bool _isAnalogsAvailable = true;

        public bool IsAccumsChecked {
            get => _isAccumsChecked;
            set {
                if (_isAccumsChecked == value) {
                    return;
                }

                _isAccumsChecked = value;
                OnIsAccumsCheckedChanged();
                OnPropertyChanged(nameof(IsAccumsChecked));
            }
        }
        bool _isAccumsChecked;

        public bool IsAccumsAvailable {
            get => _isAccumsAvailable;
            private set {
                if (_isAccumsAvailable == value) {
                    return;
                }

                _isAccumsAvailable = value;
                OnPropertyChanged(nameof(IsAccumsAvailable));
            }
        }
        bool _isAccumsAvailable = true;

        public TmAddr? HighlightedTmAddr {
            get => _highlightedTmAddr;
            private set {
                // HandleAsync sets this value, and the background-thread subscription calls it off
                // the UI thread, so this notification is raised there as well.
                if (_highlightedTmAddr == value) {
                    return;
                }

                _highlightedTmAddr = value;
                OnPropertyChanged(nameof(HighlightedTmAddr));
            }
        }
        TmAddr? _highlightedTmAddr;

        TmSideTreeBrowserStage Stage {
            get => _stage;
            set {
                if (_stage == value) {
                    return;
                }

                // IsChannelsVisible, IsRtusVisible and IsTagsVisible are computed from Stage, so
                // every change raises all three again.
                _stage = value;
                OnPropertyChanged(nameof(IsChannelsVisible));
                OnPropertyChanged(nameof(IsRtusVisible));
                OnPropertyChanged(nameof(IsTagsVisible));
                OnPropertyChanged(nameof(Stage));
            }
        }
        TmSideTreeBrowserStage _stage = TmSideTreeBrowserStage.Channels;

        public bool IsChannelsVisible => Stage == TmSideTreeBrowserStage.Channels;

        public bool IsRtusVisible => Stage == TmSideTreeBrowserStage.Rtus;

        public bool IsTagsVisible => Stage == TmSideTreeBrowserStage.Tags;

        TmSideTreeBrowserOwnerType DocOwnerType {
            get => _docOwnerType;
            set {
                if (_docOwnerType == value) {
                    return;
                }

                // The tooltip and icon are derived from the owner type, so both are raised again.
                // With Unknown they are an empty string and the default char.
                _docOwnerType = value;
                OnPropertyChanged(nameof(BindingButtonTooltip));
                OnPropertyChanged(nameof(BindingButtonIcon));
                OnPropertyChanged(nameof(DocOwnerType));
            }
        }
        TmSideTreeBrowserOwnerType _docOwnerType = TmSideTreeBrowserOwnerType.Unknown;

        public string BindingButtonTooltip => DocOwnerType switch {
            TmSideTreeBrowserOwnerType.Scheme => "Использовать для привязки на схеме",
            TmSideTreeBrowserOwnerType.Graph => "Добавить на график",
            TmSideTreeBrowserOwnerType.TmTagListsEditor => "Добавить в список",
            _ => string.Empty
        };

        public char BindingButtonIcon => DocOwnerType switch {
            TmSideTreeBrowserOwnerType.Scheme => 'c',
            TmSideTreeBrowserOwnerType.Graph => 'р',
            TmSideTreeBrowserOwnerType.TmTagListsEditor => 'р',
            _ => default
        };

        /// <summary>
        /// The Load methods clear and refill these lists. A null API result is added as an empty
        /// list.
        /// </summary>
        public IObservableCollection<TmChannel> Channels { get; } = new BindableCollection<TmChannel>();

        public IObservableCollection<TmRtu> Rtus { get; } = new BindableCollection<TmRtu>();

        public IObservableCollection<TmStatus> Statuses { get; } = new BindableCollection<TmStatus>();

        public IObservableCollection<TmAnalog> Analogs { get; } = new BindableCollection<TmAnalog>();

        public IObservableCollection<TmAccum> Accums { get; } = new BindableCollection<TmAccum>();

        [ImportingConstructor]
        public TmSideTreeBrowserDocumentViewModel(IOikDataApi api, IEventAggregator eventAggregator) {
            _api = api;
            _eventAggregator = eventAggregator;

            DisplayName = "База телеметрии";
        }

        public void SetOwnerIsScheme(IDocument owner) {
            DocOwnerType = TmSideTreeBrowserOwnerType.Scheme;
            _owner = owner;
        }

        /// <summary>
        /// Graph owners switch to analogs. Setting IsAnalogsChecked unchecks the other kinds and
        /// reloads tags if an RTU is already selected. Accumulators are also marked unavailable.
        /// </summary>
        public void SetOwnerIsSimpleGraph(IDocument owner) {
            DocOwnerType = TmSideTreeBrowserOwnerType.Graph;
            _owner = owner;

            IsAnalogsChecked = true;
            IsStatusesAvailable = true;
            IsAccumsAvailable = false;
        }

        public void SetOwnerIsTmTagListsEditor(IDocument owner) {
            DocOwnerType = TmSideTreeBrowserOwnerType.TmTagListsEditor;
            _owner = owner;
        }

        /// <summary>
        /// A null channel means the user went back, so the channel list is reloaded. Any other
        /// channel moves on to its RTUs.
        /// </summary>
        public void OnSelectedChannelChanged() {
            if (SelectedChannel is null) {
                LoadChannels();
                return;
            }

            LoadRtus();
        }

        /// <summary>
        /// This returns early when no channel is selected, which lets ReturnToChannels clear
        /// SelectedRtu without starting an RTU load.
        /// </summary>
        public void OnSelectedRtuChanged() {
            if (SelectedChannel is null) {
                return;
            }

            if (SelectedRtu is null) {
                LoadRtus();
                return;
            }

            LoadTags();
        }

        /// <summary>
        /// Only a newly checked kind acts. It clears the other two flags, whose handlers then see
        /// false and do nothing, and it reloads tags when both a channel and an RTU are chosen.
        /// </summary>
        public void OnIsStatusesCheckedChanged() {
            if (IsStatusesChecked) {
                IsAnalogsChecked = false;
                IsAccumsChecked = false;
                if (SelectedChannel is not null && SelectedRtu is not null) {
                    LoadTags();
                }
            }
        }

        public void OnIsAnalogsCheckedChanged() {
            if (IsAnalogsChecked) {
                IsStatusesChecked = false;
                IsAccumsChecked = false;
                if (SelectedChannel is not null && SelectedRtu is not null) {
                    LoadTags();
                }
            }
        }

        public void OnIsAccumsCheckedChanged() {
            if (IsAccumsChecked) {
                IsStatusesChecked = false;
                IsAnalogsChecked = false;
                if (SelectedChannel is not null && SelectedRtu is not null) {
                    LoadTags();
                }
            }
        }

        /// <summary>
        /// Channels load only on the first activation. The subscription is renewed on every
        /// activation and dropped in OnPollingDeactivated, so highlights arrive only while polling
        /// is active.
        /// </summary>
        protected override void OnPollingActivated(bool isFirst) {
            if (isFirst) {
                LoadChannels();
            }

            _eventAggregator.SubscribeOnBackgroundThread(this);
        }

        protected override void OnPollingDeactivated(bool isLast) {
            _eventAggregator.Unsubscribe(this);
        }

        /// <summary>
        /// The order matters. Clearing the channel first runs LoadChannels, so the following
        /// SelectedRtu = null hits the early return in OnSelectedRtuChanged. In the reverse order,
        /// an RTU load for the old channel would start first.
        /// </summary>
        public void ReturnToChannels() {
            SelectedChannel = null;
            SelectedRtu = null;
        }

        /// <summary>
        /// The list is cleared before the await, so old channels disappear at once while the fetch
        /// is still pending.
        /// </summary>
        async void LoadChannels() {
            Stage = TmSideTreeBrowserStage.Channels;
            Channels.Clear();

            Channels.AddRange(await _api.GetTmTreeChannels(PreferApi.Any) ?? [ ]);
        }

        /// <summary>
        /// A channel is still selected here, so clearing SelectedRtu runs LoadRtus. That fetches
        /// the RTU list again and returns Stage to Rtus.
        /// </summary>
        public void ReturnToRtus() {
            SelectedRtu = null;
        }

        /// <summary>
        /// Stage and the list are reset before the null check, so with no channel the RTU view
        /// shows empty. ChannelId is read before the await.
        /// </summary>
        async void LoadRtus() {
            Stage = TmSideTreeBrowserStage.Rtus;
            SelectedRtu = null;
            Rtus.Clear();

            if (SelectedChannel is null) {
                return;
            }

            Rtus.AddRange(await _api.GetTmTreeRtus(SelectedChannel.ChannelId, PreferApi.Any) ?? [ ]);
        }

        async void LoadTags() {
            // The version is incremented before any early return, so even a call with nothing
            // selected invalidates a fetch still in flight. For example, if analogs are requested
            // as version 3 and checking statuses makes it 4, the analog result that arrives later
            // is dropped.
            var version = ++_loadTagsVersion;
            Stage = TmSideTreeBrowserStage.Tags;
            Statuses.Clear();
            Analogs.Clear();
            Accums.Clear();
            if (SelectedChannel is null || SelectedRtu is null) {
                return;
            }

            // At most one branch runs, because at most one kind is checked, and with none checked
            // the lists stay empty. The RTU's own ChannelId is sent, not the selected channel's.
            if (IsStatusesChecked) {
                var statuses = await _api.GetTmTreeStatuses(SelectedRtu.ChannelId, SelectedRtu.RtuId, PreferApi.Any);
                if (version != _loadTagsVersion) {
                    return;
                }
                Statuses.AddRange(statuses ?? [ ]);
                return;
            }

            if (IsAnalogsChecked) {
                var analogs = await _api.GetTmTreeAnalogs(SelectedRtu.ChannelId, SelectedRtu.RtuId, PreferApi.Any);
                if (version != _loadTagsVersion) {
                    return;
                }
                Analogs.AddRange(analogs ?? [ ]);
                return;
            }

            if (IsAccumsChecked) {
                var accums = await _api.GetTmTreeAccums(SelectedRtu.ChannelId, SelectedRtu.RtuId, PreferApi.Any);
                if (version != _loadTagsVersion) {
                    return;
                }
                Accums.AddRange(accums ?? [ ]);
                return;
            }
        }

        /// <summary>
        /// This puts the address on the clipboard through AppDataFormats and reports it with the
        /// owner's toast.
        /// </summary>
        public void CopyTmAddrToClipboard(TmTag tmTag) {
            Clipboard.SetDataObject(AppDataFormats.CreateDataObject(tmTag.TmAddr));
            _owner!.ShowToast($"Адрес {tmTag.TmAddr} скопирован в буфер обмена");
        }

        /// <summary>
        /// This instance handles the same message type, so while subscribed it also highlights the
        /// address it publishes.
        /// </summary>
        public async void UseForQuickBinding(TmTag tmTag) {
            await _eventAggregator.PublishOnBackgroundThreadAsync(new EventAggregatorTmAddr {
                TmAddr = tmTag.TmAddr,
                Name = tmTag.Name
            });
        }

        /// <summary>
        /// Any publisher's address is highlighted, and the method completes synchronously.
        /// </summary>
        public Task HandleAsync(EventAggregatorTmAddr ea, CancellationToken cancellationToken) {
            HighlightedTmAddr = ea.TmAddr;
            return Task.CompletedTask;
        }
    }
}
