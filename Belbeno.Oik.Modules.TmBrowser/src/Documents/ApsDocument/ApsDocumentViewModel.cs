/*
 * Shows a tab with two lists from the data API, present statuses and unacknowledged statuses, and
 * opens an event archive or a scheme for a chosen tag. Each polling activation calls Update to
 * refill both lists.
 */
using System.ComponentModel.Composition;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.ApsDocument
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IApsDocument))]
    public sealed class ApsDocumentViewModel : Document, IApsDocument
    {
        private readonly IShell _shell;
        private readonly IOikDataApi _api;
        
        public override PollingStartApproach PollingStartApproach => PollingStartApproach.OnActivate;
        
        public IObservableCollection<TmStatus> PresentAps { get; }
        
        public IObservableCollection<TmStatus> UnackedAps { get; }
        
        [ImportingConstructor]
        public ApsDocumentViewModel(
            IOikDataApi api,
            IShell shell)
        {
            _api = api;
            _shell = shell;
            DisplayName = "АПС";
            PresentAps = new BindableCollection<TmStatus>();
            UnackedAps = new BindableCollection<TmStatus>();
        }

        protected override void OnPollingActivated(bool isFirst)
        {
            Update();
        }

        public async void Update()
        {
            // Both lists are emptied first, so while the requests are pending the view shows them
            // empty.
            PresentAps.Clear();
            UnackedAps.Clear();
            // The two requests run one after the other: the present list is filled before the
            // unacknowledged one is requested. A null result from either request adds nothing.
            PresentAps.AddRange(await _api.GetPresentAps() ?? new TmStatus[0]);
            UnackedAps.AddRange(await _api.GetUnackedAps() ?? new TmStatus[0]);
        }

        public void OpenEventsArchive(TmTag tmTag)
        {
            _shell.OpenEventsArchiveInNewTab(tmTag.TmAddr);
        }
        
        public async void OpenScheme(TmTag tmTag)
        {
            await _shell.OpenScheme(DocumentOpenOptions.NewTab(), tmTag.TmAddr);
        }
    }
}
