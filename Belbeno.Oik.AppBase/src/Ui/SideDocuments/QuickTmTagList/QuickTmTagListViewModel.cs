/*
 * Keeps a user-collected list of TmTag objects, with no two sharing an address, and hands that
 * list on to other shell features: the event archive, reports, charts, the clipboard, quick
 * binding through the event aggregator, or a saved user list in the database. The instance
 * subscribes to EventAggregatorTmAddr on a background thread, and each such event only updates
 * HighlightedTmAddr. Every method that reads or changes TmTags here locks on the collection
 * itself, and readers take copied address lists so they can work outside the lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Tm.Interfaces;
using Tin.Core;

namespace AppBaseNs.Ui.SideDocuments.QuickTmTagList
{
    [PopupDocument(
         FactoryId = "QuickTmTagList",
         DocumentType = typeof(IQuickTmTagListDocument),
         FactoryName = "Быстрый список")
     ]
    [ViewType(typeof(QuickTmTagListView))]
    [Export(typeof(IQuickTmTagListDocument)), PartCreationPolicy(CreationPolicy.NonShared)]
    public class QuickTmTagListViewModel : Document, IQuickTmTagListDocument, IHandle<EventAggregatorTmAddr>
    {
        private readonly IInfrastructure _infr;

        /// <summary>
        /// Holds the address from the last EventAggregatorTmAddr event and stays null until the
        /// first one arrives.
        /// </summary>
        private TmAddr? _highlightedTmAddr;
        public TmAddr? HighlightedTmAddr
        {
            get => _highlightedTmAddr;
            private set => this.SetPropertyValue(ref _highlightedTmAddr, value);
        }

        /// <summary>
        /// The collection also serves as the lock object for all list access in this class.
        /// </summary>
        public  BindableCollection<TmTag> TmTags { get; } = [];

        public QuickTmTagListViewModel(IInfrastructure infr)
        {
            _infr = infr;
            // From here on, published EventAggregatorTmAddr messages reach HandleAsync, including
            // those sent by UseForQuickBinding from this same instance.
            _infr.EventAggregator.SubscribeOnBackgroundThread(this);
        }

        /// <summary>
        /// C# does not allow await inside a lock, so the duplicate check and the final add run in
        /// two separate locked sections, with the property load between them.
        /// </summary>
        public async Task AddTag(TmAddr tmAddr)
        {
            lock (TmTags)
            {
                // Duplicates are matched by TmAddr.Equals, and the existing entry is kept, so
                // adding the same address twice leaves one tag.
                if (TmTags.Any(tag => tag.TmAddr.Equals(tmAddr)))
                {
                    return;
                }
            }
            var tmTag = TmTag.Create(tmAddr);
            // Fills in the tag's properties and class data before the tag becomes visible in the
            // list.
            await _infr.OikDataApi.UpdateTagPropertiesAndClassData(tmTag);
            lock (TmTags)
            {
                TmTags.Add(tmTag);
            }
        }

        public async void UseForQuickBinding(TmTag tmTag)
        {
            await _infr.EventAggregator.PublishOnBackgroundThreadAsync(new EventAggregatorTmAddr
            {
                TmAddr = tmTag.TmAddr,
                Name = tmTag.Name
            });
            // The toast appears only after the publish has completed.
            ShowToast("Адрес будет использован для привязки на схеме");
        }

        public void RemoveTag(TmTag tmTag)
        {
            lock (TmTags)
            {
                TmTags.Remove(tmTag);
            }
        }

        public void OpenEventsArchiveFromList()
        {
            // The event archive and the chart get only TmStatus and TmAnalog addresses, while the
            // report gets every address in the list.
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
            // Addresses are joined with commas using each TmAddr's string form, so a list of two
            // tags gives "a,b".
            System.Windows.Clipboard.SetText(string.Join(",", GetAllTagsAddresses()));
            ShowToast("Список скопирован в буфер обмена");
        }

        public async void UseListForQuickBinding()
        {
            await _infr.EventAggregator.PublishOnBackgroundThreadAsync(new EventAggregatorTmAddrList
            {
                TmAddrList = GetAllTagsAddresses()
            });
            ShowToast("Список будет использован для привязки на схеме");
        }

        /// <summary>
        /// Returns a snapshot copy, so callers can use it after the lock is released while the list
        /// keeps changing.
        /// </summary>
        private List<TmAddr> GetAllTagsAddresses()
        {
            lock (TmTags)
            {
                return TmTags.Select(tag => tag.TmAddr).ToList();
            }
        }

        /// <summary>
        /// Any tag that is neither TmStatus nor TmAnalog is dropped, so a list with one status tag,
        /// one analog tag and one tag of another kind yields two addresses.
        /// </summary>
        private List<TmAddr> GetAllTagsWithoutAccumsAddresses()
        {
            lock (TmTags)
            {
                return TmTags
                    .Where(tag => tag is TmStatus || tag is TmAnalog)
                    .Select(tag => tag.TmAddr)
                    .ToList();
            }
        }

        public void ClearList()
        {
            lock (TmTags)
            {
                TmTags.Clear();
            }
        }

        public async void SaveList()
        {
            var name = string.Empty;
            var isPublic = false;
            // The prompt fills name and isPublic through the callbacks. A false result means the
            // user cancelled, and then nothing is saved.
            if (!await GetRelevantModalService()
                    .TryPromptWithExtraToggleAsync(result => name = result,
                        extraResult => isPublic = extraResult,
                        "Наименование нового пользовательского списка",
                        "Общий доступ для всех пользователей",
                        false,
                        "Добавить список"))
            {
                return;
            }

            try
            {
                await Infrastructure.DbService.AddTmTagList(name, isPublic, TmTags);
                ShowToast("Пользовательский список сохранен");
            }
            catch (Exception ex)
            {
                // A failed save does not throw out of this async void method and is shown as an
                // error toast with the exception message.
                ShowToastError(ex.Message);
            }
        }

        public Task HandleAsync(EventAggregatorTmAddr ea, CancellationToken cancellationToken)
        {
            HighlightedTmAddr = ea.TmAddr;
            return Task.CompletedTask;
        }

        protected override void OnBaseCreated()
        {
            base.OnBaseCreated();
            OverrideViewType(typeof(QuickTmTagListView));
            DisplayName = "Быстрый список";
        }
    }
}
