/*
 * Side-panel browser of the telemetry tree that moves through three stages: channels, then the
 * RTUs of the chosen channel, then the status, analog or accumulator tags of the chosen RTU.
 * Setting SelectedChannel or SelectedRtu runs the loader for the next stage, and clearing either
 * one goes back a stage. Stage decides which visibility flag is true. The three kind checkboxes
 * act as one exclusive choice, and changing the kind reloads the tags. The owner set through a
 * SetOwnerIs method decides the binding button and shows toasts, and addresses pass through the
 * event aggregator while polling is active.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using AppBaseNs;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.TmSideTreeBrowser
{
    /// <summary>
    /// NonShared gives each import its own instance, so every owner document keeps separate
    /// selection, stage and lists.
    /// </summary>
    [Export(typeof(ITmSideTreeBrowserDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [RegularDocument(FactoryId = 508, DocumentType = typeof(ITmSideTreeBrowserDocument), FactoryName = "База телеметрии для боковой панели")]
    public sealed class TmSideTreeBrowserViewModel : Document, ITmSideTreeBrowserDocument,
        IHandle<EventAggregatorTmAddr>
    {
        private readonly IOikDataApi _api;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Null until a SetOwnerIs method runs; CopyTmAddrToClipboard dereferences it, so an owner
        /// must be set before that call.
        /// </summary>
        private IDocument _owner;

        public override PollingStartApproach PollingStartApproach => PollingStartApproach.Immediate;
        /// <summary>
        /// The loaders clear and refill these collections; the instances are never replaced, so
        /// view bindings stay attached.
        /// </summary>
        public IObservableCollection<TmChannel> Channels { get; } = new BindableCollection<TmChannel>();
        public IObservableCollection<TmRtu> Rtus { get; } = new BindableCollection<TmRtu>();
        public IObservableCollection<TmStatus> Statuses { get; } = new BindableCollection<TmStatus>();
        public IObservableCollection<TmAnalog> Analogs { get; } = new BindableCollection<TmAnalog>();
        public IObservableCollection<TmAccum> Accums { get; } = new BindableCollection<TmAccum>();

        private TmChannel _selectedChannel;
        public TmChannel SelectedChannel
        {
            get => _selectedChannel;
            set
            {
                // The static object.Equals treats null-to-null and equal items as no change, so
                // selecting the same channel again triggers no reload.
                if (Equals(_selectedChannel, value)) return;
                _selectedChannel = value;
                OnSelectedChannelChanged();
                OnPropertyChanged();
            }
        }

        private TmRtu _selectedRtu;
        public TmRtu SelectedRtu
        {
            get => _selectedRtu;
            set
            {
                // Same guard as for the channel: reselecting the current RTU does not reload its
                // tags.
                if (Equals(_selectedRtu, value)) return;
                _selectedRtu = value;
                OnSelectedRtuChanged();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Statuses start checked, so the first RTU that is opened shows statuses unless an owner
        /// setup changes the kind.
        /// </summary>
        private bool _isStatusesChecked = true;
        public bool IsStatusesChecked
        {
            get => _isStatusesChecked;
            set
            {
                if (_isStatusesChecked == value) return;
                _isStatusesChecked = value;
                // Checking one kind sets the other two to false through their setters. Those calls
                // do not cascade, because each handler acts only when its own flag becomes true.
                OnIsStatusesCheckedChanged();
                OnPropertyChanged();
            }
        }

        private bool _isAnalogsChecked;
        public bool IsAnalogsChecked
        {
            get => _isAnalogsChecked;
            set
            {
                if (_isAnalogsChecked == value) return;
                _isAnalogsChecked = value;
                OnIsAnalogsCheckedChanged();
                OnPropertyChanged();
            }
        }

        private bool _isAccumsChecked;
        public bool IsAccumsChecked
        {
            get => _isAccumsChecked;
            set
            {
                if (_isAccumsChecked == value) return;
                _isAccumsChecked = value;
                OnIsAccumsCheckedChanged();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// In this class only SetOwnerIsSimpleGraph changes the availability flags; the checkbox
        /// handlers never read them.
        /// </summary>
        private bool _isStatusesAvailable = true;
        public bool IsStatusesAvailable
        {
            get => _isStatusesAvailable;
            private set
            {
                if (_isStatusesAvailable == value)
                {
                    return;
                }

                _isStatusesAvailable = value;
                OnPropertyChanged();
            }
        }

        private bool _isAnalogsAvailable = true;
        public bool IsAnalogsAvailable
        {
            get => _isAnalogsAvailable;
            private set
            {
                if (_isAnalogsAvailable == value)
                {
                    return;
                }

                _isAnalogsAvailable = value;
                OnPropertyChanged();
            }
        }

        private bool _isAccumsAvailable = true;
        public bool IsAccumsAvailable
        {
            get => _isAccumsAvailable;
            private set
            {
                if (_isAccumsAvailable == value)
                {
                    return;
                }

                _isAccumsAvailable = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set from HandleAsync when an address is published on the aggregator, which can include
        /// addresses from other browser instances.
        /// </summary>
        private TmAddr _highlightedTmAddr;
        public TmAddr HighlightedTmAddr
        {
            get => _highlightedTmAddr;
            private set
            {
                if (_highlightedTmAddr == value)
                {
                    return;
                }

                _highlightedTmAddr = value;
                OnPropertyChanged();
            }
        }

        private TmSideTreeBrowserStage _stage;

        private TmSideTreeBrowserStage Stage
        {
            get => _stage;
            set
            {
                if (_stage == value) return;
                _stage = value;
                // The three visibility flags are computed from Stage, so each one is notified
                // here. For the stages Channels, Rtus and Tags, exactly one flag is true.
                OnPropertyChanged(nameof(IsChannelsVisible));
                OnPropertyChanged(nameof(IsRtusVisible));
                OnPropertyChanged(nameof(IsTagsVisible));
                OnPropertyChanged();
            }
        }

        public bool IsChannelsVisible => Stage == TmSideTreeBrowserStage.Channels;

        public bool IsRtusVisible => Stage == TmSideTreeBrowserStage.Rtus;

        public bool IsTagsVisible => Stage == TmSideTreeBrowserStage.Tags;

        private TmSideTreeBrowserOwnerType _docOwnerType;
        private TmSideTreeBrowserOwnerType DocOwnerType
        {
            get => _docOwnerType;
            set
            {
                if (_docOwnerType == value)
                {
                    return;
                }

                _docOwnerType = value;
                // The tooltip and icon are computed from the owner type, so they are renotified
                // whenever it changes.
                OnPropertyChanged(nameof(BindingButtonTooltip));
                OnPropertyChanged(nameof(BindingButtonIcon));
                OnPropertyChanged();
            }
        }

        public string BindingButtonTooltip
        {
            get
            {
                string result;
                // Scheme gives the text for binding on a scheme, Graph gives the text for adding
                // to a chart, and TmTagListsEditor gives the text for adding to a list. Any other
                // owner type yields an empty string.
                switch (DocOwnerType)
                {
                    case TmSideTreeBrowserOwnerType.Scheme:
                        result = "Использовать для привязки на схеме";
                        break;
                    case TmSideTreeBrowserOwnerType.Graph:
                        result = "Добавить на график";
                        break;
                    case TmSideTreeBrowserOwnerType.TmTagListsEditor:
                        result = "Добавить в список";
                        break;
                    default:
                        result = string.Empty;
                        break;
                }

                return result;
            }
        }

        public char BindingButtonIcon
        {
            get
            {
                char result;
                // Graph and TmTagListsEditor share one glyph and Scheme has its own; any other
                // owner type gives '\0'.
                switch (DocOwnerType)
                {
                    case TmSideTreeBrowserOwnerType.Scheme:
                        result = 'c';
                        break;
                    case TmSideTreeBrowserOwnerType.Graph:
                        result = 'р';
                        break;
                    case TmSideTreeBrowserOwnerType.TmTagListsEditor:
                        result = 'р';
                        break;
                    default:
                        result = '\0';
                        break;
                }

                return result;
            }
        }

        [ImportingConstructor]
        public TmSideTreeBrowserViewModel(IOikDataApi api, IEventAggregator eventAggregator)
        {
            _api = api;
            _eventAggregator = eventAggregator;
            DisplayName = "База телеметрии";
        }

        public void SetOwnerIsScheme(IDocument owner)
        {
            DocOwnerType = TmSideTreeBrowserOwnerType.Scheme;
            _owner = owner;
        }

        public void SetOwnerIsSimpleGraph(IDocument owner)
        {
            DocOwnerType = TmSideTreeBrowserOwnerType.Graph;
            _owner = owner;
            // Checking analogs here also unchecks statuses and accumulators through
            // OnIsAnalogsCheckedChanged. Accumulators are then marked unavailable, while statuses
            // stay available.
            IsAnalogsChecked = true;
            IsStatusesAvailable = true;
            IsAccumsAvailable = false;
        }

        public void SetOwnerIsTmTagListsEditor(IDocument owner)
        {
            DocOwnerType = TmSideTreeBrowserOwnerType.TmTagListsEditor;
            _owner = owner;
        }

        public void OnSelectedChannelChanged()
        {
            // A cleared channel goes back to the first stage and reloads the channel list; any
            // chosen channel loads its RTUs.
            if (SelectedChannel == null)
            {
                LoadChannels();
                return;
            }

            LoadRtus();
        }

        public void OnSelectedRtuChanged()
        {
            // Without a channel nothing happens. ReturnToChannels clears the channel first, which
            // loads channels, so the SelectedRtu = null that follows must not switch the view to
            // the RTU stage.
            if (SelectedChannel == null) return;

            // A cleared RTU goes back to the RTU list of the current channel.
            if (SelectedRtu == null)
            {
                LoadRtus();
                return;
            }

            LoadTags();
        }

        public void OnIsStatusesCheckedChanged()
        {
            if (IsStatusesChecked)
            {
                IsAnalogsChecked = false;
                IsAccumsChecked = false;
                // Tags reload only when both a channel and an RTU are chosen; otherwise the new
                // kind is used by the next LoadTags.
                if (SelectedChannel != null && SelectedRtu != null)
                {
                    LoadTags();
                }
            }
        }

        public void OnIsAnalogsCheckedChanged()
        {
            if (IsAnalogsChecked)
            {
                IsStatusesChecked = false;
                IsAccumsChecked = false;
                if (SelectedChannel != null && SelectedRtu != null)
                {
                    LoadTags();
                }
            }
        }

        public void OnIsAccumsCheckedChanged()
        {
            if (IsAccumsChecked)
            {
                IsStatusesChecked = false;
                IsAnalogsChecked = false;
                if (SelectedChannel != null && SelectedRtu != null)
                {
                    LoadTags();
                }
            }
        }

        protected override void OnPollingActivated(bool isFirst)
        {
            // Channels load only on the first activation; later activations keep the current stage
            // and lists.
            if (isFirst)
            {
                LoadChannels();
            }

            // Address events arrive only while polling is active, between this subscription and
            // the unsubscribe in OnPollingDeactivated, and they are delivered on a background
            // thread.
            _eventAggregator.SubscribeOnBackgroundThread(this);
        }

        protected override void OnPollingDeactivated(bool isLast)
        {
            _eventAggregator.Unsubscribe(this);
        }

        public void ReturnToChannels()
        {
            // Trace: clearing the channel loads channels, then clearing the RTU is ignored by
            // OnSelectedRtuChanged because no channel is set.
            SelectedChannel = null;
            SelectedRtu = null;
        }

        private async void LoadChannels()
        {
            Stage = TmSideTreeBrowserStage.Channels;
            Channels.Clear();
            // A null result from the API is treated as an empty list, so AddRange never receives
            // null.
            Channels.AddRange(await _api.GetTmTreeChannels() ?? []);
        }

        public void ReturnToRtus()
        {
            // Clearing the RTU triggers OnSelectedRtuChanged, which reloads the RTUs of the
            // still-selected channel.
            SelectedRtu = null;
        }

        private async void LoadRtus()
        {
            Stage = TmSideTreeBrowserStage.Rtus;
            // The RTU from an earlier channel is dropped, so the tag stage cannot be reached with
            // an RTU that does not belong to the new channel.
            SelectedRtu = null;
            Rtus.Clear();
            // The list is cleared before this check, so with no channel the Rtus stage shows an
            // empty list.
            if (SelectedChannel == null)
            {
                return;
            }

            Rtus.AddRange(await _api.GetTmTreeRtus(SelectedChannel.ChannelId) ?? []);
        }

        /// <summary>
        /// Version stamp for LoadTags calls, raised by one on each call and compared after every
        /// await.
        /// </summary>
        private int _loadTagsVersion;

        /// <summary>
        /// Only the list for the checked kind is filled, and the other two stay empty. When calls
        /// overlap, only the results of the latest call are appended.
        /// </summary>
        private async void LoadTags()
        {
            var version = ++_loadTagsVersion;
            Stage = TmSideTreeBrowserStage.Tags;
            Statuses.Clear();
            Analogs.Clear();
            Accums.Clear();
            // All three lists are cleared before this check, so a missing selection leaves the
            // Tags stage empty.
            if (SelectedChannel == null || SelectedRtu == null)
            {
                return;
            }
            if (IsStatusesChecked)
            {
                // The RTU's own ChannelId is passed to the API, not SelectedChannel.ChannelId.
                var statuses = await _api.GetTmTreeStatuses(SelectedRtu.ChannelId, SelectedRtu.RtuId);
                // Example: call A takes version 1 and call B takes version 2. When A resumes, 1 !=
                // 2, so A returns without adding and B's result is kept.
                if (version != _loadTagsVersion) return;
                Statuses.AddRange(statuses ?? []);
            }
            else if (IsAnalogsChecked)
            {
                var analogs = await _api.GetTmTreeAnalogs(SelectedRtu.ChannelId, SelectedRtu.RtuId);
                if (version != _loadTagsVersion) return;
                Analogs.AddRange(analogs ?? []);
            }
            else if (IsAccumsChecked)
            {
                var accums = await _api.GetTmTreeAccums(SelectedRtu.ChannelId, SelectedRtu.RtuId);
                if (version != _loadTagsVersion) return;
                Accums.AddRange(accums ?? []);
            }
        }

        public void CopyTmAddrToClipboard(TmTag tmTag)
        {
            // The address is placed on the clipboard in the AppDataFormats data object, and a
            // confirmation toast is shown through the owner document.
            System.Windows.Clipboard.SetDataObject(AppDataFormats.CreateDataObject(tmTag.TmAddr));
            _owner.ShowToast($"Адрес {tmTag.TmAddr} скопирован в буфер обмена");
        }

        public async void UseForQuickBinding(TmTag tmTag)
        {
            // The event goes to every subscribed handler, including this instance's HandleAsync
            // while it is subscribed, so the sent address also becomes highlighted here.
            await _eventAggregator.PublishOnBackgroundThreadAsync(
                new EventAggregatorTmAddr { TmAddr = tmTag.TmAddr, Name = tmTag.Name });
        }

        public Task HandleAsync(EventAggregatorTmAddr ea, CancellationToken cancellationToken)
        {
            // This runs on the aggregator's background thread, so the property change notification
            // is raised from that thread.
            HighlightedTmAddr = ea.TmAddr;
            return Task.CompletedTask;
        }
    }
}
