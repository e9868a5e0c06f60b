/*
 * Shows a map document with a fixed set of markers built in memory, and keeps the telemetry shown
 * on them current while the document is polled. On initialize, the view model fills two tag lists
 * and creates markers that hold those same tag objects; one marker also follows two analog tags as
 * its coordinates. When polling starts it loads tag properties once and starts a timer whose
 * callback refreshes the values and re-arms itself while polling is active. Updating the shared
 * tag objects is what updates or moves the markers that hold them. Zoom is kept within a fixed
 * range by re-entering the ZoomLevel setter, and clicking a marker can open a linked document.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using System.Collections.Generic;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using System.Windows.Media;
using Caliburn.Micro;
using Telerik.Windows.Controls.Map;

namespace Belbeno.Oik.Modules.GeneralWidgets.Documents.Map
{
    /// <summary>
    /// NonShared creation means each import through MEF gets its own instance, with its own tag
    /// lists, markers and timer.
    /// </summary>
    [Export(typeof(IOldMapDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class MapDocumentViewModel : Document, IOldMapDocument
    {
        private readonly IShell _shell;
        private readonly IOikDataApi _api;
        private IOldMapDocumentView _view;
        /// <summary>
        /// Created with only a callback, this System.Threading.Timer does not fire until it is
        /// started when polling activates.
        /// </summary>
        private readonly Timer _updateTimer;

        public override PollingStartApproach PollingStartApproach => PollingStartApproach.OnActivate;

        /// <summary>
        /// Together with MinZoomLevel this bounds ZoomLevel to 10..18, enforced by
        /// OnZoomLevelChanged; the initial level 14 is inside the range.
        /// </summary>
        public int MaxZoomLevel { get; } = 18;

        public int MinZoomLevel { get; } = 10;

        private int _zoomLevel = 14;
        public int ZoomLevel
        {
            get { return _zoomLevel; }
            set
            {
                // This guard also ends the re-entry from OnZoomLevelChanged: once the clamped
                // value is stored, the next assignment of the same value returns here.
                if (_zoomLevel == value)
                    return;
                // The value is stored before the range check runs, because OnZoomLevelChanged
                // reads ZoomLevel to decide whether to clamp.
                _zoomLevel = value;
                NotifyOfPropertyChange(nameof(IsZoomLevelForSimpleMarker));
                OnZoomLevelChanged();
                // Example: ZoomIn at 18 stores 19, then OnZoomLevelChanged sets 18 through a
                // nested call that notifies once; this outer call then notifies again, so
                // listeners end up reading 18.
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Within the clamped range this is true only at levels 10 and 11.
        /// </summary>
        public bool IsZoomLevelForSimpleMarker => ZoomLevel < 12;

        public IObservableCollection<MapMarker> Markers { get; } = new BindableCollection<MapMarker>();

        /// <summary>
        /// These lists are exactly what the timer refreshes; every TmTag shown on a marker is one
        /// of these objects, so refreshing them updates all markers that hold them.
        /// </summary>
        private readonly List<TmStatus> _tmStatuses = new List<TmStatus>();
        private readonly List<TmAnalog> _tmAnalogs = new List<TmAnalog>();

        [ImportingConstructor]
        public MapDocumentViewModel(IShell shell, IOikDataApi api)
        {
            _shell = shell;
            _api = api;
            DisplayName = "Карта X";
            _updateTimer = new Timer(UpdateTelemetryTick);
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // Markers below pick tags by index into these lists, so reordering or removing entries
            // here changes which values each marker shows.
            _tmStatuses.AddRange(new[]
            {
                new TmStatus(24, 1, 1),
                new TmStatus(20, 1, 1),
            });
            _tmAnalogs.AddRange(new[]
            {
                new TmAnalog(0, 1, 1),
                new TmAnalog(0, 1, 3),
                new TmAnalog(20, 1, 1),
                new TmAnalog(20, 1, 2),
                new TmAnalog(20, 1, 3),
                new TmAnalog(20, 1, 4),
                new TmAnalog(20, 1, 5),
                new TmAnalog(24, 1, 100),
                new TmAnalog(24, 1, 101),
            });

            // One array of the same three tag objects is handed to every marker in the batch
            // below; each marker copies the references into its own collection, so all of them
            // show identical values.
            var tags = new TmTag[]
            {
                _tmAnalogs[0],
                _tmAnalogs[1],
                _tmStatuses[0],
            };

            // These markers have a fixed position and no target document, so OpenDocument does
            // nothing for them.
            Markers.AddRange(new[]
            {
                new MapMarker(56.8309, 60.5629, "ПС Нагорная 110/10 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.8314, 60.4645, "ПС Фильтровальная 110/6 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.84743, 60.49078, "ПС Водопроводная 110/35/6 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.8474, 60.5036, "ПС Береговая 35/6 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.7884, 60.4639, "ПС Широкая речка 35/6 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.82416, 60.52188, "ПС Московская 110/35/10 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.82467, 60.52279, "ПС Отрадная 110/10 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.775, 60.4709, "ПС Рябина 220/110/10/6 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.7939, 60.5335, "ПС Петрищевская 110/10 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.7749, 60.5543, "ПС Академическая 110/10 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.8089, 60.5642, "ПС Ясная 110/10 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.82164, 60.60768, "ПС Арена 110/10 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.80598, 60.61855, "ПС Чкаловская 110/10/6 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.79991, 60.62373, "ПС Ботаническая 110/10 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.78566, 60.61245, "ПС Братская 110/35/10/6 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.75678, 60.59318, "ПС Керамик 110/6 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.75827, 60.56986, "ПС Овощная 110/10 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.74053, 60.60295, "ПС Загородная 110/6 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.7872, 60.6621, "ПС Алмазная 110/10 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.775, 60.6332, "ПС Уктусская 110/35/6 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.7601, 60.7156, "ПС Нижнеисетская 110/35/10 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.7578, 60.7349, "ПС Рулонная 110/10 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.79824, 60.75034, "ПС Лечебная 110/10 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.78798, 60.78525, "ПС Исток 35/6 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.7555, 60.783, "ПС Авиатор 110/10/6 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.83396, 60.60885, "ПС Центральная 35/6 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.8457, 60.5884, "ПС Новая 110/10 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.8213, 60.6655, "ПС Сибирская 110/35/10/6 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.82803, 60.62856, "ПС Октябрьская 110/10/6 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.83819, 60.6386, "ПС Малышевская 110/35/6 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.84728, 60.66731, "ПС Восход 110/6 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.8265, 60.6922, "ПС Весна 110/10/6 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.8839, 60.6983, "ПС Шарташская 35/6 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.90671, 60.72492, "ПС Труд 35/6 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.8677, 60.6489, "ПС Бархотка 110/10/6 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.8463, 60.5484, "ПС Виз 110/35/6 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.86492, 60.52814, "ПС Узловая 110/6 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.88504, 60.52101, "ПС Дальняя 110/6 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.8514, 60.6128, "ПС Металлист 35/10/6 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.865, 60.6016, "ПС Северная 110/35/6 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.87785, 60.57369, "ПС Термическая 110/6 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.87507, 60.60892, "ПС Космическая 110/10 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.8806, 60.604, "ПС Литейная 110/35/6 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.89774, 60.61535, "ПС Орджоникидзевская 110/10/6 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.91391, 60.59273, "ПС Веер 110/10 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(56.90978, 60.62807, "ПС Даурская 110/10/6 кВ", "ОАО «Сеть-Пример»", tags),
                new MapMarker(Color.FromArgb(80, 230, 74, 25), 56.88099, 60.62308, "ПС Свердловская 110/35/10 кВ", "ОАО «Регион-Пример»", tags),
                new MapMarker(Color.FromArgb(80, 230, 74, 25), 56.75422, 60.80397, "ПС Кольцово 35/6 кВ", "ОАО «Регион-Пример»", tags),
            });

            // The office marker shows its own five analogs and one status, and is the one marker
            // that links to a document.
            var officeMarker = new MapMarker(Color.FromArgb(80, 48, 63, 159), 56.82329, 60.55223, "Офис ООО «Пример-Софт»", "г. Примерград, ул. Примерная 1",
                new TmTag[] { _tmAnalogs[2], _tmAnalogs[3], _tmAnalogs[4], _tmAnalogs[5], _tmAnalogs[6], _tmStatuses[1] })
            {
                // Setting both keys makes OpenDocument act on this marker; a null factory id would
                // make it return early.
                TargetDocFactoryId = VarKeys.Scheme,
                TargetDocId = new VarKey(31u)
            };
            Markers.Add(officeMarker);

            // The coordinates 0, 0 are replaced straight away by SetLocationTmAddr, which reads
            // the current values of the two analogs.
            var brigadeMarker = new MapMarker(Color.FromArgb(127, 230, 74, 25), 0, 0, "Выездная бригада ремонта №1");
            // Both analogs are in _tmAnalogs, so each timer refresh can move this marker through
            // their PropertyChanged events.
            brigadeMarker.SetLocationTmAddr(_tmAnalogs[7], _tmAnalogs[8]);
            Markers.Add(brigadeMarker);
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            // The as cast leaves _view null when the loaded view does not implement
            // IOldMapDocumentView.
            _view = view as IOldMapDocumentView;
        }

        protected override void OnPollingActivated(bool isFirst)
        {
            // Property and class data load is started without awaiting, so the value refresh below
            // begins in parallel with it.
            UpdateTelemetryInfo();

            // A zero delay asks for the first value refresh right away; later ticks are scheduled
            // by UpdateTelemetryTick itself.
            _updateTimer.StartTimer(0);
        }

        protected override void OnPollingDeactivated(bool isLast)
        {
            // Stopping before disposing keeps a late tick from restarting the timer; an update
            // already awaiting sees the polling state, set before this runs, and does not re-arm it.
            _updateTimer.StopTimer();

            // On the final deactivation each marker unhooks its handlers from the analog tags it
            // follows.
            if (isLast)
                Markers.ForEach(m => m.Dispose());
        }

        /// <summary>
        /// As a timer callback this runs on a thread pool thread, and it does not return to the
        /// timer until the update has finished.
        /// </summary>
        private async void UpdateTelemetryTick(object state)
        {
            await UpdateTelemetry();
            // The next tick is scheduled only after the current update has finished, and only
            // while polling is Started or Resumed, so a stop or pause ends the cycle after the
            // update in flight.
            if (PollingState == PollingState.Started || PollingState == PollingState.Resumed)
                _updateTimer.StartTimer(1000);
        }

        private async void UpdateTelemetryInfo()
        {
            // Status and analog requests run together and this method finishes when both have
            // completed.
            await Task.WhenAll(
                _api.UpdateTagsPropertiesAndClassData(_tmStatuses, DataApiPreference.Realtime),
                _api.UpdateTagsPropertiesAndClassData(_tmAnalogs, DataApiPreference.Realtime)
            );
        }

        private async Task UpdateTelemetry()
        {
            // Unlike UpdateTelemetryInfo this refreshes only current values, and it returns a Task
            // so the tick can await it before re-arming.
            await Task.WhenAll(
                _api.UpdateStatuses(_tmStatuses, DataApiPreference.Realtime),
                _api.UpdateAnalogs(_tmAnalogs, DataApiPreference.Realtime)
            );
        }

        /// <summary>
        /// No bounds check is needed here; stepping past 18 or below 10 is undone by the setter
        /// through OnZoomLevelChanged.
        /// </summary>
        public void ZoomIn()
        {
            ZoomLevel++;
        }

        public void ZoomOut()
        {
            ZoomLevel--;
        }

        /// <summary>
        /// Each branch assigns a bound and returns; the nested setter call then runs this method
        /// again, where neither condition holds.
        /// </summary>
        public void OnZoomLevelChanged()
        {
            if (ZoomLevel > MaxZoomLevel)
            {
                ZoomLevel = MaxZoomLevel;
                return;
            }
            if (ZoomLevel < MinZoomLevel)
            {
                ZoomLevel = MinZoomLevel;
                return;
            }
        }

        public void OpenDocument(MapMarker marker)
        {
            // Markers without a factory id are plain markers with no linked document, so a click
            // on them does nothing.
            if (VarKey.IsNull(marker.TargetDocFactoryId))
                return;
            // With the alternative modifier held, the target replaces this document in its own
            // tab; otherwise it opens in a new tab.
            if (_shell.IsAlternativeModifierOn())
                _shell.OpenDocumentInThisTab(TryGetWorkspaceHolder(), marker.TargetDocFactoryId, marker.TargetDocId);
            else
                _shell.OpenDocumentInNewTab(marker.TargetDocFactoryId, marker.TargetDocId);
        }
    }

    /// <summary>
    /// One map pin: position, brush, title, content text, the telemetry tags to show and an
    /// optional link to another document; it can also follow two analog tags as its coordinates.
    /// </summary>
    public class MapMarker : PropertyChangedBase, IDisposable
    {
        private Location _location;
        public Location Location
        {
            get { return _location; }
            set
            {
                // Location is compared by value, so writing the same coordinates raises no change
                // notification.
                if (Location.Equals(_location, value))
                    return;
                _location = value;
                NotifyOfPropertyChange();
            }
        }

        private Brush _color;
        public Brush Color
        {
            get { return _color; }
            set
            {
                // object.Equals avoids notifying when the same brush instance is set again.
                if (Equals(_color, value))
                    return;
                _color = value;
                NotifyOfPropertyChange();
            }
        }

        private string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                // Ordinal comparison is case-sensitive, so a change only in letter case still
                // notifies.
                if (string.Equals(_title, value, StringComparison.Ordinal))
                    return;
                _title = value;
                NotifyOfPropertyChange();
            }
        }

        private string _content;
        public string Content
        {
            get { return _content; }
            set
            {
                if (string.Equals(_content, value, StringComparison.Ordinal))
                    return;
                _content = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// True only after SetLocationTmAddr has received two non-null analogs; Dispose relies on
        /// it to know which handlers to remove.
        /// </summary>
        public bool HasDynamicLocation => _tmAnalogLatitude != null && _tmAnalogLongitude != null;

        public IObservableCollection<TmTag> TmTags { get; } = new BindableCollection<TmTag>();

        /// <summary>
        /// Kept current by the CollectionChanged handler that the constructor attaches to TmTags.
        /// </summary>
        public bool HasTmTags => TmTags.Count > 0;

        private VarKey _targetDocFactoryId;
        public VarKey TargetDocFactoryId
        {
            get { return _targetDocFactoryId; }
            set
            {
                if (VarKey.Equals(_targetDocFactoryId, value))
                    return;
                _targetDocFactoryId = value;
                NotifyOfPropertyChange();
            }
        }

        private VarKey _targetDocId;
        public VarKey TargetDocId
        {
            get { return _targetDocId; }
            set
            {
                if (VarKey.Equals(_targetDocId, value))
                    return;
                _targetDocId = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Without a color this delegates to the main constructor with a fixed default color.
        /// </summary>
        public MapMarker(double latitude, double longitude, string title, string content = null, IEnumerable<TmTag> tmTags = null)
            : this(System.Windows.Media.Color.FromArgb(80, 0, 121, 107), latitude, longitude, title, content, tmTags)
        { }

        public MapMarker(Color color, double latitude, double longitude, string title, string content = null, IEnumerable<TmTag> tmTags = null)
        {
            Location = new Location(latitude, longitude);
            Title = title;
            Content = content;
            // Freezing makes the WPF brush unmodifiable, which also lets it be used from threads
            // other than the one that created it.
            Color = new SolidColorBrush(color);
            Color.Freeze();
            // Subscribed before tags are added, so the initial AddRange already raises the
            // HasTmTags notification.
            TmTags.CollectionChanged += (s, ea) => NotifyOfPropertyChange(() => HasTmTags);
            // The tag sequence is copied to a list first so it is enumerated only once.
            var tags = tmTags?.ToList();
            if (!tags.IsNullOrEmpty())
                TmTags.AddRange(tags);
        }

        private TmAnalog _tmAnalogLatitude;
        private TmAnalog _tmAnalogLongitude;

        public void SetLocationTmAddr(TmAnalog tmAnalogLatitude, TmAnalog tmAnalogLongitude)
        {
            // With either analog null the marker keeps its fixed position and HasDynamicLocation
            // stays false.
            if (tmAnalogLatitude == null || tmAnalogLongitude == null)
                return;
            _tmAnalogLatitude = tmAnalogLatitude;
            _tmAnalogLongitude = tmAnalogLongitude;
            // The marker takes the current values at once instead of waiting for the next change
            // notification.
            SetLocation(_tmAnalogLatitude.Value, _tmAnalogLongitude.Value);
            // The handlers ignore which property changed; any notification re-reads Value, and the
            // Location equality check drops repeats.
            _tmAnalogLatitude.PropertyChanged += TmAnalogLatitudeChanged;
            _tmAnalogLongitude.PropertyChanged += TmAnalogLongitudeChanged;
        }

        public void SetLocation(double latitude, double longitude)
        {
            Location = new Location(latitude, longitude);
        }

        public void SetLatitude(double latitude)
        {
            // Only one coordinate changes per event: a latitude update to 56.8 from (0, 0) gives
            // (56.8, 0) until the longitude event arrives.
            Location = new Location(latitude, Location.Longitude);
        }

        public void SetLongitude(double longitude)
        {
            Location = new Location(Location.Latitude, longitude);
        }

        /// <summary>
        /// Events from the tag can arrive on the thread that refreshed it, so Location changes may
        /// be raised off the UI thread.
        /// </summary>
        private void TmAnalogLatitudeChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            SetLatitude(_tmAnalogLatitude.Value);
        }

        private void TmAnalogLongitudeChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            SetLongitude(_tmAnalogLongitude.Value);
        }

        public void Dispose()
        {
            // Markers without dynamic location never subscribed, so disposing them does nothing.
            if (HasDynamicLocation)
            {
                _tmAnalogLatitude.PropertyChanged -= TmAnalogLatitudeChanged;
                _tmAnalogLongitude.PropertyChanged -= TmAnalogLongitudeChanged;
            }
        }
    }
}
