using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;

using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.UiBlocks.ContextMenuNs;

using Caliburn.Micro;

using Belbeno.Oik.Modules.Scheme.Interfaces;

using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.Scheme.Documents.Placards
{
    /// <summary>
    /// All active placards in the grid of the view, with the scheme and the object each one stands on. The
    /// list is read when polling starts and again whenever the message service tells of a placard change.
    /// </summary>
    [RegularDocument(FactoryId = FactoryIds.Placards, DocumentType = typeof(IPlacardsDocument), FactoryName = "Плакаты и значки", IconKey = "|TabPlacards")]
    [Export(typeof(IPlacardsDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class PlacardsDocumentViewModel : Document, IPlacardsDocument
    {
        private readonly IInfrastructure _infr;
        private readonly IShell _shell;
        private readonly IMqService _mqService;

        public IObservableCollection<Placard> Placards { get; } = new BindableCollection<Placard>();

        [ImportingConstructor]
        public PlacardsDocumentViewModel(IInfrastructure infr, IShell shell, IMqService mqService)
        {
            _infr = infr;
            _shell = shell;
            _mqService = mqService;
            DisplayName = "Плакаты и значки";
        }

        public override PollingStartApproach PollingStartApproach => PollingStartApproach.Simple;

        protected override ICustomTools CreateToolsForExportToWorkspaceBar() => new PlacardsTools(this);

        public override IList<ItemBase> CollectToolMenu() =>
        [
            new CommandItem { DisplayName = "Отчёт", Command = new RelayCommand(_ => OpenReport()) },
        ];

        /// <summary>
        /// The view declares the grid only; its rows are the placards of this document.
        /// </summary>
        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            if (view is PlacardsDocumentView placardsView)
                placardsView.GridViewPlacards.ItemsSource = Placards;
        }

        protected override void OnPollingActivated(bool isFirst)
        {
            _mqService.SubscribeToPlacardsChange(HandlePlacardsChanged);
            _ = UpdatePlacards();
        }

        protected override void OnPollingDeactivated(bool isLast)
        {
            _mqService.UnsubscribeFromPlacardsChange(HandlePlacardsChanged);
        }

        private void HandlePlacardsChanged()
        {
            _ = UpdatePlacards();
        }

        /// <summary>
        /// Each placard gets its type from the reference data and the name of its scheme, read once per scheme.
        /// </summary>
        private async Task UpdatePlacards()
        {
            var placards = (await _infr.DbService.GetAllPlacards()).Select(dto => dto.MapToEntity()).ToList();
            var schemeNames = new Dictionary<int, string>();
            foreach (var placard in placards)
            {
                placard.TryAttachType(_infr.DataContext.PlacardTypes);
                var schemeId = placard.Tob.Scheme;
                if (!schemeNames.TryGetValue(schemeId, out var schemeName))
                {
                    schemeName = await _infr.DbService.GetSchemeName(schemeId);
                    schemeNames[schemeId] = schemeName;
                }
                placard.LocationScheme = schemeName;
            }

            Placards.Clear();
            Placards.AddRange(placards);
        }

        private async void OpenReport()
        {
            await _shell.OpenReportInNewTab(Placards.ToList(), DisplayName, DisplayName);
        }
    }
}
