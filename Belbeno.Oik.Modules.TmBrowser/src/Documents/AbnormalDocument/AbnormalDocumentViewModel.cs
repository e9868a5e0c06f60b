/*
 * Shows a tab listing the statuses the data API reports as abnormal, and lets the user open an
 * event archive or a scheme for one of them. Each polling activation reloads the list through
 * Update, which empties the bound collection before it awaits the API.
 */
using System.ComponentModel.Composition;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.AbnormalDocument
{
    [Export(typeof(IAbnormalDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class AbnormalDocumentViewModel : Document, IAbnormalDocument
    {
        private readonly IShell _shell;
        private readonly IOikDataApi _api;
        
        public override PollingStartApproach PollingStartApproach => PollingStartApproach.OnActivate;
        
        public IObservableCollection<TmStatus> AbnormalStatuses { get; }
        
        [ImportingConstructor]
        public AbnormalDocumentViewModel(
            IOikDataApi api,
            IShell shell)
        {
            _api = api;
            _shell = shell;
            DisplayName = "Сигналы ненорм. режим";
            AbnormalStatuses = new BindableCollection<TmStatus>();
        }

        protected override void OnPollingActivated(bool isFirst)
        {
            Update();
        }

        public async void Update()
        {
            AbnormalStatuses.Clear();
            // A null result from the API is treated as no statuses, so the list stays empty
            // instead of failing.
            AbnormalStatuses.AddRange(await _api.GetAbnormalStatuses() ?? new TmStatus[0]);
        }

        public void OpenEventsArchive(TmTag tmTag)
        {
            _shell.OpenEventsArchiveInNewTab(tmTag.TmAddr);
        }
        
        public async void OpenScheme(TmTag tmTag)
        {
            // The scheme for the tag's address opens in a new tab, and the call is awaited inside
            // an async void handler.
            await _shell.OpenScheme(DocumentOpenOptions.NewTab(), tmTag.TmAddr);
        }
    }
}
