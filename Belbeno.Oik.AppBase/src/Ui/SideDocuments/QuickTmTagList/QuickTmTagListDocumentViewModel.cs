/*
 * Keeps a user-built list of tags, each created from an address and updated through the realtime
 * data API before it is listed. Whole-list actions send the addresses to the events archive,
 * report and chart tabs, to the clipboard, to quick binding through the event aggregator, or to a
 * saved named list. The class subscribes to address events, and each one received, including those
 * it publishes itself, sets the highlighted address. Changes and snapshots of the list lock on the
 * collection itself.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;

using Caliburn.Micro;
using Belbeno.Oik.Tm.Interfaces;
using Tin.Core;

namespace AppBaseNs.Ui.SideDocuments.QuickTmTagList
{
    [PopupDocument(FactoryId = "QuickTmTagList", DocumentType = typeof(IQuickTmTagListDocument),
        FactoryName = "Быстрый список")]
    [Export(typeof(IQuickTmTagListDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class QuickTmTagListDocumentViewModel : Document, IQuickTmTagListDocument, IHandle<EventAggregatorTmAddr>
    {
        public BindableCollection<TmTag> TmTags { get; } = new BindableCollection<TmTag>();

        private readonly IInfrastructure _infr;

        private TmAddr _highlightedTmAddr;

        /// <summary>
        /// The setter is private; the value changes only through HandleAsync.
        /// </summary>
        public TmAddr HighlightedTmAddr
        {
            get => _highlightedTmAddr;
            private set => SetPropertyValue(ref _highlightedTmAddr, value);
        }

        public QuickTmTagListDocumentViewModel(IInfrastructure infr)
        {
            _infr = infr;
            _infr.EventAggregator.SubscribeOnBackgroundThread(this);
            DisplayName = "Быстрый список";
        }

        public async Task AddTag(TmAddr tmAddr)
        {
            // A tag with an equal TmAddr makes the call a no-op; the lock is released before the
            // await because await cannot run inside a lock.
            lock (TmTags)
            {
                if (TmTags.Any(tag => tag.TmAddr.Equals(tmAddr)))
                    return;
            }

            var tmTag = TmTag.Create(tmAddr);
            // Awaited before the add, so the list receives the tag only after this update
            // completes.
            await _infr.OikDataApi.UpdateTagPropertiesAndClassData(tmTag, PreferApi.RealtimeDataApi);
            lock (TmTags)
                TmTags.Add(tmTag);
        }

        public async void UseForQuickBinding(TmTag tmTag)
        {
            await _infr.EventAggregator.PublishOnBackgroundThreadAsync(
                new EventAggregatorTmAddr { TmAddr = tmTag.TmAddr, Name = tmTag.Name });

            // The toast shows only after publishing completes.
            ShowToast("Адрес будет использован для привязки на схеме");
        }

        public void RemoveTag(TmTag tmTag)
        {
            lock (TmTags)
                TmTags.Remove(tmTag);
        }

        public void OpenEventsArchiveFromList()
        {
            // Events archive and chart get only the status and analog addresses; report, clipboard
            // and list binding get every address.
            _infr.Shell.OpenEventsArchiveInNewTab(GetAllTagsWithoutAccumsAddresses());
        }

        public async void OpenReportFromList()
        {
            await _infr.Shell.OpenReportInNewTab(GetAllTagsAddresses());
        }

        public void OpenChartFromList()
        {
            _infr.Shell.OpenChartInNewTab(GetAllTagsWithoutAccumsAddresses());
        }

        public void CopyListToClipboard()
        {
            // Addresses are joined with commas, each in TmAddr's string form.
            Clipboard.SetText(string.Join(",", GetAllTagsAddresses()));
            ShowToast("Список скопирован в буфер обмена");
        }

        public async void UseListForQuickBinding()
        {
            await _infr.EventAggregator.PublishOnBackgroundThreadAsync(
                new EventAggregatorTmAddrList
                {
                    TmAddrList = GetAllTagsAddresses()
                });

            ShowToast("Список будет использован для привязки на схеме");
        }

        private System.Collections.Generic.List<TmAddr> GetAllTagsAddresses()
        {
            lock (TmTags)
                return TmTags.Select(tag => tag.TmAddr).ToList();
        }

        private System.Collections.Generic.List<TmAddr> GetAllTagsWithoutAccumsAddresses()
        {
            lock (TmTags)
                return TmTags.Where(tag => tag is TmStatus | tag is TmAnalog).Select(tag => tag.TmAddr).ToList();
        }

        public void ClearList()
        {
            lock (TmTags)
                TmTags.Clear();
        }

        public async void SaveList()
        {
            string name = string.Empty;
            bool isPublic = false;

            // Returns when the prompt yields false; otherwise name and isPublic were set through
            // the two callbacks.
            if (!await GetRelevantModalService().TryPromptWithExtraToggleAsync(result => { name = result; },
                    extraResult => { isPublic = extraResult; },
                    "Наименование нового пользовательского списка",
                    "Общий доступ для всех пользователей", false, "Добавить список"))
                return;

            try
            {
                // A failure while saving shows as an error toast instead of escaping this async
                // void method.
                await Infrastructure.DbService.AddTmTagList(name, isPublic, TmTags);
                ShowToast("Пользовательский список сохранен");
            }
            catch (System.Exception ex)
            {
                ShowToastError(ex.Message);
            }
        }

        public Task HandleAsync(EventAggregatorTmAddr ea, System.Threading.CancellationToken cancellationToken)
        {
            // Only updates the highlight, so a completed task is returned.
            HighlightedTmAddr = ea.TmAddr;
            return Task.CompletedTask;
        }
    }
}
