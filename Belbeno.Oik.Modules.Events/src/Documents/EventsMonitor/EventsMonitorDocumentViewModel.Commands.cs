/*
 * Context-menu and toolbar commands of the events monitor document: acknowledging and removing
 * events through the bound monitor, saving event notes, opening schemes, charts, reports and
 * archives for an event's address, and temporarily blocking a tag's events. Most commands first
 * check that the monitor or the chosen event is present, and for a null event they show an error
 * toast asking the user to repeat the command. Notes and tag blocks are first written through the
 * data services and then published on the message queue, so other clients are told only after the
 * write succeeds.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Modules.Events.Interfaces;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.TmServices;
using AppBaseNs.UiBlocks.ContextMenuNs;
using Belbeno.Oik.Utils;
using JetBrains.Annotations;

namespace Belbeno.Oik.Modules.Events.Documents.EventsMonitor
{
    partial class EventsMonitorDocumentViewModel
    {
        public async void AckItem(TmUnionEventProxy eventProxy)
        {
            // Before the first polling activation no monitor is bound, so acknowledging silently
            // does nothing.
            if (_eventMonitor == null) return;
            await _eventMonitor.AckItem(eventProxy);
        }

        public bool RemoveItem(TmUnionEventProxy eventProxy)
        {
            // Returns false both when no monitor is bound and when the monitor reports that the
            // item was not removed.
            return _eventMonitor != null && _eventMonitor.RemoveItem(eventProxy);
        }

        /// <summary>
        /// True only when the current user may acknowledge, a monitor is bound and its NeedAckTypes
        /// is nonzero; change notification for this is raised when the monitor is first bound.
        /// </summary>
        public bool CanAckAll => Infrastructure.UserService.CanAck() 
            && (_eventMonitor != null) && _eventMonitor.NeedAckTypes != 0;

        public async Task AckAll()
        {
            if (_eventMonitor == null) return;
            await _eventMonitor.AckAll();
        }

        /// <summary>
        /// Removal is offered only when a monitor is bound and its DeleteBan is off.
        /// </summary>
        public bool CanRemoveAllAcked => _eventMonitor != null && !_eventMonitor.DeleteBan;

        public void RemoveAllAcked()
        {
            _eventMonitor?.RemoveAllAcked();
        }

        public async void OpenReportAll()
        {
            // The report title is the document name plus, when a quick filter is active, a second
            // line with the filter text cut to 255 characters; the tab caption stays the plain
            // name.
            var displayName = DisplayName;
            // QuickFilter.ToString returns an empty string when no importance filter is active, so
            // no filter line is added then.
            var viewFilterString = GridTools.GetViewFilterString(_quickFilter.ToString());
            if (!string.IsNullOrEmpty(viewFilterString))
            {
                displayName += "\nФильтр просмотра: " + viewFilterString.TruncateIfLongerThan(255);
            }
            
            // Only the rows in the grid's current, filtered collection are sent; with no loaded
            // view the list passed is null.
            await _shell.OpenReportInNewTab(_view?.CurrentCollection.ToList(), displayName, DisplayName);
        }

        public async void OpenBlockedTags()
        {
            var dialogService = GetRelevantModalService();
            // The blocked-tags dialog is created through the container, with this document set as
            // its owner.
            await dialogService.ShowAsync(_infr.MakeDocumentByIoC<ITagsWithBlockedEvents>().SetOwner(this));
        }

        public async void UpdateEventNotes([NotNull] TmUnionEventProxy item)
        {
            var doc = _infr
                .MakeDocumentByIoC<IEventNotesEditor>()
                .SetInput(item);

            // The editor is modal; a false result means the user cancelled and nothing is written
            // or published.
            var res = await GetRelevantModalService().ShowAsync(doc, $"Заметки к событию от {item.Time}");
            if (!res) return;
            try
            {
                // An item is either a telemetry event or a user action, and each kind has its own
                // notes store and queue message.
                if (item.IsTmEvent)
                {
                    var dto = EventNotesUtil.Create(item.TmEvent, doc.Comment, doc.Time, doc.TagId, FindTagName(doc.TagId));
                    // The database write comes before publishing, so if the write throws, nothing
                    // is published.
                    await _infr.DbService.AddOrUpdateTmEventNotes(dto);
                    await _infr.MqService.PublishTmEventNotes(dto);
                }
                else
                {
                    var dto = EventNotesUtil.Create(item.UserAction, doc.Comment, doc.Time, doc.TagId, FindTagName(doc.TagId));
                    await _infr.DbService.AddOrUpdateUserActionNotes(dto);
                    await _infr.MqService.PublishUserActionNotes(dto);
                }
            }
            catch (Exception ex)
            {
                // A failure in either the write or the publish is logged and shown as a toast
                // rather than escaping this async void method.
                Logger.Error(ex, "Ошибка записи заметок к событию {time}", item.Time);
                ShowToastError($"Ошибка записи заметок к событию {item.Time}: {ex.Message}");
            }
        }

        private string FindTagName(Guid? tagId)
        {
            // Returns the tag name from the cached EventTags dictionary, or null when no tag was
            // chosen or the id is not in the cache.
            if (tagId == null) return null;
            if (_infr.DataContext.EventTags.TryGetValue(tagId.Value, out var tag)) return tag.Name;
            return null;
        }

        public async void OpenSchemeByEquipmentInLocation(DocumentOpenLocation location, TmUnionEventProxy item)
        {
            if (item == null)
            {
                ShowToastError("Ошибка, попробуйте повторить команду");
                return;
            }

            // Only items with action equipment and an ExtraId open a scheme, with ExtraId as the
            // target; any other item is ignored without a message.
            if (item.HasActionEquipment && item.UserAction?.ExtraId != null)
            {
                await OpenSchemeInLocation(location, item.UserAction.ExtraId.Value);
            }
        }

        public async void OpenDocumentInLocation(DocumentOpenLocation location, TmUnionEventProxy item)
        {
            if (item == null)
            {
                ShowToastError("Ошибка, попробуйте повторить команду");
                return;
            }

            // Same rule as for schemes, but HasActionDocument is checked, and the document type is
            // left undefined for the opener.
            if (item.HasActionDocument && item.UserAction?.ExtraId != null)
            {
                await TryOpenDocumentInLocation(location, item.UserAction.ExtraId.Value, DocumentType.Undefined);
            }
        }

        public async void OpenSchemeByTmAddrInLocation(DocumentOpenLocation location, TmUnionEventProxy item)
        {
            if (item == null)
            {
                ShowToastError("Ошибка, попробуйте повторить команду");
                return;
            }

            // Items without an address, or whose address text does not parse, do nothing.
            if (!item.HasTmAddr || !TmAddr.TryParse(item.TmAddrString, out var tmAddr)) return;
            await OpenSchemeInLocation(location, tmAddr);
        }

        public void OpenChart(TmUnionEventProxy item)
        {
            if (item == null)
            {
                ShowToastError("Ошибка, попробуйте повторить команду");
                return;
            }

            // Unlike the scheme command, HasTmAddr is not checked here; a failed parse alone skips
            // the chart.
            if (TmAddr.TryParse(item.TmAddrString, out var tmAddr))
            {
                _shell.OpenChartInNewTab(tmAddr);
            }
        }

        public async void OpenReport(TmUnionEventProxy item)
        {
            if (item == null)
            {
                ShowToastError("Ошибка, попробуйте повторить команду");
                return;
            }

            if (TmAddr.TryParse(item.TmAddrString, out var tmAddr))
            {
                await _shell.OpenReportInNewTab(tmAddr);
            }
        }

        public void OpenNearestEvents(TmUnionEventProxy item, NearestEventsContext context)
        {
            if (item == null)
            {
                ShowToastError("Ошибка, попробуйте повторить команду");
                return;
            }

            // With a parsed address the archive is narrowed to that tag and, for telemetry events,
            // to its class id; otherwise it opens around the event time with no tag and class 0.
            if (item.HasTmAddr && TmAddr.TryParse(item.TmAddrString, out var tmAddr))
            {
                _shell.OpenEventsArchiveInNewTab(item.Time, context, tmAddr, item.TmEvent?.TmClassId ?? 0);
            }
            else
            {
                _shell.OpenEventsArchiveInNewTab(item.Time, context, null, 0);
            }
        }

        public async void BlockTmTagEventsForCustomTime(TmUnionEventProxy item)
        {
            if (item == null)
            {
                ShowToastError("Ошибка, попробуйте повторить команду");
                return;
            }
            DateTime? endBlockTime = default;
            var dialogService = GetRelevantModalService();
            // The prompt writes the chosen time through the callback; a false return means cancel,
            // and a time still null after confirmation is reported as an error.
            if (!await dialogService.TryPromptDateTimeAsync(r => endBlockTime = r, 
                content: "Укажите время окончания блокировки", okButtonContent: "Заблокировать")) return;
            if (endBlockTime == null)
            {
                ShowToastError("Ошибка установки времени блокировки");
                return;
            }

            await BlockTmTagEvents(item, endBlockTime.Value);
        }

        public async void BlockTmTagEventsForMinutes(TmUnionEventProxy item, int minutesToBlock)
        {
            if (item == null)
            {
                ShowToastError("Ошибка, попробуйте повторить команду");
                return;
            }

            // Uses local time; for example, 30 minutes asked at 14:10 gives an end time of 14:40.
            var endBlockTime = DateTime.Now.AddMinutes(minutesToBlock);
            await BlockTmTagEvents(item, endBlockTime);
        }

        public async Task BlockTmTagEvents(TmUnionEventProxy item, DateTime endBlockTime)
        {
            if (item == null)
            {
                ShowToastError("Ошибка, попробуйте повторить команду");
                return;
            }

            // Items without a TmEvent have no tag to block and are skipped.
            if (item.TmEvent?.HasTmAddr == true && TmAddr.TryParse(item.TmEvent.TmAddrString, out var tmAddr))
            {
                var comment = string.Empty;
                // Cancelling the reason prompt aborts the whole block, while an empty reason is
                // accepted and published as an empty comment.
                if (AskForTmTagEventsBlockReason)
                {
                    var dialogService = GetRelevantModalService();
                    if (!await dialogService.TryPromptAsync(r => comment = r,
                        content: "Укажите причину блокировки (можно оставить поле пустым)"))
                    {
                        return;
                    }
                }
                var tmTag = TmTag.Create(tmAddr);
                // The tag's properties and class data are requested before the block call, and
                // tmTag.Name in the toasts below is read after this.
                await _api.UpdateTagPropertiesAndClassData(tmTag);
                // The block, with its end time and reason, is published only when the server call
                // reports success.
                if (await _api.BlockTagEventsTemporarily(tmTag, endBlockTime))
                {
                    await _mqService.PublishTmTagEventsBlockedTemporarily(tmTag, endBlockTime, comment);
                    ShowToast($"Новые тревоги и события для \"{tmTag.Name}\" заблокированы");
                }
                else
                {
                    ShowToastError($"Ошибка блокировки \"{tmTag.Name}\"");
                }
            }
        }

        protected override ICustomTools CreateToolsForExportToWorkspaceBar()
        {
            return new EventsMonitorTools(this);
        }

        public override System.Collections.Generic.IList<ItemBase> CollectToolMenu()
        {
            // The tool menu comes from GridTools, which is set up on the grid when polling first
            // activates.
            return GridTools.CollectMenu();
        }
    }
}
