/*
 * Shows a tab of current limit alarms, which can be narrowed to one analog address, and opens a
 * chart or a scheme for a chosen alarm. Update runs on each polling activation and on every
 * assignment to Filter. It clears the bound list, awaits the API, and then adds only the alarms
 * that match.
 */
using System.ComponentModel.Composition;
using System.Linq;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.AlarmsDocument
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IAlarmsDocument))]
    [Export(typeof(IAlarmPage))]
    public sealed class AlarmsDocumentViewModel : Document, IAlarmsDocument, IAlarmPage
    {
        private readonly IShell _shell;
        private readonly IOikDataApi _api;
        /// <summary>
        /// Null means no filtering. Any other address keeps only the alarms whose analog has that
        /// address.
        /// </summary>
        private TmAddr _filter;
        
        public override PollingStartApproach PollingStartApproach => PollingStartApproach.OnActivate;

        public IObservableCollection<TmAlarm> PresentAlarms { get; }

        /// <summary>Limit alarms are set on analogs.</summary>
        public AlarmPageTag Tag { get; } = new AlarmPageTag(TmType.Analog);

        /// <summary>Set, the list holds only the alarms of this analog; it is read again at once.</summary>
        public TmAddr Filter
        {
            get => _filter;
            set
            {
                _filter = value;
                // Assigning the same address again still triggers a fresh reload.
                Update();
            }
        }

        [ImportingConstructor]
        public AlarmsDocumentViewModel(
            IOikDataApi api,  
            IShell shell)
        {
            _api = api;
            _shell = shell;
            DisplayName = "Уставки";
            PresentAlarms = new BindableCollection<TmAlarm>();
        }

        protected override void OnPollingActivated(bool isFirst)
        {
            Update();
        }

        public async void Update()
        {
            PresentAlarms.Clear();
            // A null API result counts as an empty set. The filter is read when the results
            // arrive, after the await, not when Update starts.
            PresentAlarms.AddRange((await _api.GetPresentAlarms() ?? new TmAlarm[0])
                .Where(a => _filter == null || a.TmAnalog?.TmAddr == _filter));
        }

        public void OpenChart(TmAlarm tmAlarm)
        {
            // The alarm must carry an analog, because its address is read directly to open the
            // chart in a new tab.
            _shell.OpenChartInNewTab(tmAlarm.TmAnalog.TmAddr);
        }
        
        public async void OpenScheme(TmAlarm tmAlarm)
        {
            await _shell.OpenScheme(DocumentOpenOptions.NewTab(), tmAlarm.TmAnalog.TmAddr);
        }
    }
}
