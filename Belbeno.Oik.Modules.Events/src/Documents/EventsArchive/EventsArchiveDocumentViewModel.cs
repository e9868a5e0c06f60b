/*
 * Loads the event archive and the user-action archive for one TmEventFilter and merges both into a
 * single bindable list of TmUnionEventProxy rows. A filter arrives from the customization context,
 * from a document-id change or from saved layout XML, and the query runs in UpdateAsyncCore. That
 * method marshals the list swap and the toast messages onto the UI thread. The filter side panel
 * opens when polling starts with an empty list and closes after a query completes. Row actions
 * open schemes, charts, reports and nearest events, or edit notes, which are written to the
 * database and published to the message queue.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Xml;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.IO;
using AppBaseNs.ShellServices;
using AppBaseNs.TmServices;
using AppBaseNs.UiBlocks.ContextMenuNs;
using AppBaseNs.UiBlocks.HotKeys;
using AppBaseNs.UiServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Events.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Newtonsoft.Json;
using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.Events.Documents.EventsArchive
{
	[RegularDocument(
		FactoryId = FactoryIds.EventsArchive,
		FactoryName = "Архив событий",
		DocumentType = typeof(IEventsArchiveDocument),
		IconKey = "|TabEventsArchive"
	)]
	[Export(typeof(IEventsArchiveDocument))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public sealed class EventsArchiveDocumentViewModel : Document, IEventsArchiveDocument
	{
		public override PollingStartApproach PollingStartApproach => PollingStartApproach.AfterInit;

		private readonly IOikDataApi _api;
		private readonly IInfrastructure _infr;
		private readonly IShell _shell;

		private IEventsArchiveDocumentView _view;
		private TmEventFilter _filter;
		public TmEventFilter Filter
		{
			get => _filter;
			private set
			{
				// The early return avoids redundant notifications. HasFilter, HasAdvancedFilter,
				// FilterStartTime and FilterEndTime are all computed from Filter, so each change
				// raises them together with Filter itself.
				if (Equals(_filter, value))
					return;
				_filter = value;
				OnPropertyChanged(() => HasFilter);
				OnPropertyChanged(() => HasAdvancedFilter);
				OnPropertyChanged(() => FilterStartTime);
				OnPropertyChanged(() => FilterEndTime);
				OnPropertyChanged(() => Filter);
			}
		}

		/// <summary>
		/// Holds event rows and user-action rows together. UpdateAsyncCore replaces the whole
		/// content in one batch rather than appending to it.
		/// </summary>
		public IObservableCollection<TmUnionEventProxy> Events { get; } = new BindableCollection<TmUnionEventProxy>();
		public SideScreen SideScreen { get; }

		/// <summary>
		/// Set to true when a query starts and back to false inside the UI-thread callback, after
		/// the results have been applied.
		/// </summary>
		private bool _isBusy;
		public bool IsBusy
		{
			get => _isBusy;
			set
			{
				if (_isBusy == value)
					return;
				_isBusy = value;
				OnPropertyChanged(() => IsBusy);
			}
		}
		
		/// <summary>
		/// Null when SideScreen.AddItem returns null. _filterDocument is then null too, and the
		/// filter-panel calls pass the null item straight to SideScreen.
		/// </summary>
		private SideScreenItem _filterScreen;
		private IEventsArchiveFilterDocument _filterDocument;

		[ImportingConstructor]
		public EventsArchiveDocumentViewModel(IOikDataApi api, IShell shell, IInfrastructure infr)
		{
			_api = api;
			_shell = shell;
			_infr = infr;

			DisplayName = "Архив событий";

			SideScreen = new SideScreen {Parent = this};
			GridTools = new GridToolsViewModel(_infr, false, true);
			InitializeFilterDocument();

			ToggleFilterCommand = new RelayCommand(_ => ToggleFilter());
			UpdateCommand = new RelayCommand(_ => Update());
		}

		protected override IList<HotKeyPresentation> CreateHotKeys()
		{
			return new[]
			{
				HotKeyPresentation.CreateWithCtrl(Key.F, ToggleFilterCommand, "Показать/скрыть фильтр выборки"),
				HotKeyPresentation.Create(Key.F5, UpdateCommand, "Сделать новый запрос с текущим фильтром"),
			};
		}

		private void InitializeFilterDocument()
		{
			// SideScreen must already exist with its Parent set, which is why the constructor
			// creates it before calling this method.
			_filterScreen = SideScreen.AddItem(VarKeys.EventsArchiveFilter);
			_filterDocument = _filterScreen?.GetDocument() as IEventsArchiveFilterDocument;
			_filterDocument?.SetOwner(this);
		}

		protected override void OnViewLoaded(object view)
		{
			base.OnViewLoaded(view);

			// If the view does not implement IEventsArchiveDocumentView, no grid settings are
			// restored and GetView falls back to the base implementation.
			_view = view as IEventsArchiveDocumentView;
			if (_view == null)
				return;

			// Stored column layout is applied only when a UI item exists for this id. GridTools is
			// set up with the same id either way.
			var settingsId = AppBaseNs.DataServices.DbService.GetIdForArchEventsGridSettings();
			if (_infr.DataContext.UiItemCollection.TryGetValue(settingsId, out var dbItem))
			{
				GridViewHelper.LoadFromXml(_view.GridViewElement, dbItem.Xml1);
			}
			GridTools.Setup(_view.GridViewElement, settingsId);
		}

		public override object GetView(object context = null)
		{
			return _view ?? base.GetView(context);
		}

		#region Lifecycle

		protected override void OnActivate()
		{
			base.OnActivate();
			
			// The side screen is activated after the base class and deactivated before it, so it
			// lives strictly inside the document's active period.
			SideScreen.Activate();
		}

		protected override void OnDeactivate(bool close)
		{
			SideScreen.Deactivate(close);
			base.OnDeactivate(close);
		}

		protected override void OnPollingActivated(bool isFirst)
		{
			// The filter panel opens automatically only while no results are shown. A fresh tab
			// prompts for a filter, but a tab that already holds a result does not reopen the
			// panel.
			if (Events.Count == 0)
			{
				ShowFilter();
			}
		}

		protected override void OnPollingDeactivated(bool isLast)
		{
			HideFilter();
		}

		public override bool UseCustomization => true;

		protected override void CustomizeImpl(
			bool inLoading,
			DocumentCustomizationPoint point,
			VarKey docId,
			object documentContext)
		{
			// An EventsFilterDocumentContext tries its sources in order: explicit Filter, then
			// Tma, then JsonString. A bare TmEventFilter also runs the query, while a TmAddr or a
			// JSON string only sets Filter. A null filter, for example from malformed JSON, skips
			// the query and assigns null to Filter.
			var query = false;
			TmEventFilter filter = null;
			

			if (documentContext is EventsFilterDocumentContext ctx)
			{
				query = ctx.ExecuteQuery;
				filter = ctx.Filter;
				if (filter == null && ctx.Tma != null)
				{
					filter = TmEventFilterHelper.CreateDefaultFilterWithTmAddr(ctx.Tma);
				}
				if (filter == null && !string.IsNullOrEmpty(ctx.JsonString))
				{
					filter = JsonStringToFilter(ctx.JsonString);
				}
			}
			else if (documentContext is TmEventFilter f)
			{
				query = true;
				filter = f;
			}
			else if (documentContext is TmAddr tma)
			{
				filter = TmEventFilterHelper.CreateDefaultFilterWithTmAddr(tma);
			}
			else if (documentContext is string json)
			{
				filter = JsonStringToFilter(json);
			}

			if (query && filter != null)
			{
				// The task is not awaited, so customization returns while the query is still
				// running. The Blocking flag selects the asynchronous UI dispatch.
				UpdateAsyncCore(filter, (point & DocumentCustomizationPoint.Blocking) != 0);
			}
			else
			{
				Filter = filter;
			}
		}

		private static TmEventFilter JsonStringToFilter(string jsonString)
		{
			// The anonymous object is only a shape template, so the expected JSON looks like
			// {"Ts":[...],"Ti":[...]}. Only JsonException is mapped to null.
			var anon = new {Ts = new string[] { }, Ti = new string[] { }};
			try
			{
				var o = JsonConvert.DeserializeAnonymousType(jsonString, anon);
				return TmEventFilterHelper.CreateDefaultFilterWithTmAddrStringList(o.Ts, o.Ti);
			}
			catch (JsonException)
			{
				return null;
			}
		}

		protected override async Task<bool> CanChangeDocIdAsync(VarKey newId, object documentContext)
		{
			// A null id is rejected. A TMA id is converted field by field into a TmAddr, with Type
			// cast through int. Any other id is parsed as JSON through JsonStringToFilter.
			if (VarKey.IsNull(newId))
				return false;

			TmEventFilter f = null;
			TmaStruct tma = default;
			if (newId.TryAsTma(out tma))
			{
				f = TmEventFilterHelper.CreateDefaultFilterWithTmAddr(new TmAddr((TmType)(int)tma.Type, tma.Ch, tma.Rtu, tma.Point));
			}
			else
			{
				f = JsonStringToFilter(newId.StringValue);
			}
			// Unparsable ids return false and leave Filter unchanged. A successful change only
			// sets the filter and does not query.
			if (f == null)
				return false;

			Filter = f;
			return true;
		}

		#endregion Lifecycle

		public Task UpdateAsync(TmEventFilter filter)
		{
			// Public callers always get synchronous UI marshaling.
			return UpdateAsyncCore(filter, false);
		}

		/// <summary>
		/// The two archives are queried in sequence, so a failed event query skips the user-action
		/// query and leaves userActionsLoaded false. The finally block still refreshes the list and clears
		/// IsBusy, and the exception then propagates to the caller.
		/// </summary>
		private async Task UpdateAsyncCore(TmEventFilter filter, bool inBlockingUI)
		{
			// Filter is assigned before querying, so bindings show the requested filter even when
			// the query throws.
			Filter = filter;

			IReadOnlyCollection<TmEvent> events = null;
			IReadOnlyCollection<TmUserAction> userActions = null;
			var eventsLoaded = false;
			var userActionsLoaded = false;
			// The counts stay 0 when the API returns null, and the UI callback relies on that to
			// skip AddRange.
			int eventCount = 0;
			int userActionCount = 0;
			try
			{
				IsBusy = true;
				events = await _api.GetEventsArchive(filter);
				eventsLoaded = true;

				if (events != null)
				{
					eventCount = events.Count;
				}

				userActions = await _api.GetUserActionsArchive(filter);
				userActionsLoaded = true;

				if (userActions != null)
				{
					userActionCount = userActions.Count;
				}
			}
			finally
			{
				// The results are dropped entirely while the document is being disposed.
				if (!InDisposing)
				{
					Action<Action> deferred;
					// BeginOnUIThread queues the callback without waiting, so completion is not
					// held up by a UI thread busy in blocking customization. OnUIThread runs the
					// callback and waits for it.
					if (inBlockingUI)
					{
						deferred = action => Execute.BeginOnUIThread(action);
					}
					else
					{
						deferred = action => Execute.OnUIThread(action);
					}

					deferred(() =>
					{
						// The list is replaced only if at least one query finished. When the event
						// query fails, the old rows stay. When only the user-action query fails,
						// the list shows the events alone.
						if (eventsLoaded | userActionsLoaded)
						{
							// Notifications are suppressed during Clear and AddRange, and Refresh
							// then raises one reset. The finally block restores notifying even if
							// building a proxy throws.
							Events.IsNotifying = false;
							try
							{
								Events.Clear();
								if (eventCount != 0)
								{
									// eventCount and userActionCount are non-zero only when their collections were
									// non-null, so checking the count also guards against null.
									Events.AddRange(events.Select(ev => new TmUnionEventProxy(ev,
										FindTagName(ev.NoteTagId))));
								}
								if (userActionCount != 0)
								{
									Events.AddRange(userActions.Select(ev => new TmUnionEventProxy(ev,
										FindTagName(ev.NoteTagId))));
								}
							}
							finally
							{
								Events.IsNotifying = true;
								Events.Refresh();
							}
						}

						IsBusy = false;

						// Hiding the panel and showing toasts need a loaded view. IsBusy and the
						// list are updated regardless.
						if (!IsViewLoaded)
							return;

						HideFilter();

						// Because the queries run in sequence, a failed event query means the
						// user-action query never ran, so only one error toast appears.
						if (!eventsLoaded)
						{
							_infr.ToastService.Show(this, "Ошибка запроса");
						}
						else if (!userActionsLoaded)
						{
							_infr.ToastService.Show(this, "Ошибка запроса пользовательских событий");
						}

						// For example, 3 events and 2 user actions give 5, which
						// PluralUtil.GetDeclension uses to pick one of the three word forms.
						if (eventCount > 0 || userActionCount > 0)
						{
							var sDeclension = 
								PluralUtil.GetDeclension(eventCount + userActionCount, "событие", "события", "событий");
							_infr.ToastService.Show(
								this, $"Загружено {eventCount + userActionCount} {sDeclension} по заданному фильтру");
						}

						// The "none found" toast requires both queries to succeed with zero rows.
						// A partial failure with no rows shows only the error toast.
						if (eventsLoaded & userActionsLoaded && eventCount == 0 && userActionCount == 0)
						{
							_infr.ToastService.Show(this, "События по заданному фильтру отсутствуют");
						}
					});
				}
			}
		}

		public override bool IsSerializable => false;

		protected override void SerializeOtherElements(Serializer serializer, XmlWriter writer)
		{
			var filter = Filter;
			if (filter == null)
				return;

			// The DebugUtils flag chooses between a json attribute and the helper's XML layout.
			// TryCreateDocumentContext reads either form.
			if (DebugUtils.IsEventsNewVersion)
			{
				var jsonString = JsonConvert.SerializeObject(filter);
				writer.WriteStartElement("filter");
				writer.WriteAttributeString("json", jsonString);
				writer.WriteEndElement();
			}
			else
			{
				TmEventFilterHelper.SerializeToXmlWriter(filter, writer, "filter");
			}
		}

		protected override object TryCreateDocumentContext(DocumentLoader loader, LoaderAdapter adapter)
		{
			// When this context reaches CustomizeImpl, ExecuteQuery being false means the restored
			// filter is only assigned and not queried.
			var filterElement = loader.DocRoot.Element("filter");
			if (filterElement == null)
				return null;

			TmEventFilter filter = null;
			var jsonString = filterElement.Attribute("json")?.Value;
			// The presence of the json attribute alone decides which format is parsed.
			if (jsonString != null)
			{
				filter = JsonConvert.DeserializeObject<TmEventFilter>(jsonString);
			}
			else
			{
				filter = TmEventFilterHelper.BuildFromXElement(filterElement);
			}
			
			if (filter == null)
				return null;

			return new EventsFilterDocumentContext {Filter = filter, ExecuteQuery = false};
		}

		#region Commands

		#region FilterCommand

		public void ToggleFilter()
		{
			SideScreen.TogglePanel(_filterScreen);
		}

		public void ShowFilter()
		{
			SideScreen.ShowPanel(_filterScreen);
		}

		public void HideFilter()
		{
			SideScreen.HidePanel();
		}

		#endregion FilterCommand

		#region UpdateCommand

		/// <summary>
		/// A filter without StartTime counts as no filter, which leaves the date range out of the
		/// report title.
		/// </summary>
		public bool HasFilter => Filter?.StartTime != null;

		public bool HasAdvancedFilter => Filter?.IsAdvanced ?? false;

		/// <summary>
		/// A missing bound falls back to the current time on every read.
		/// </summary>
		public DateTime FilterStartTime => Filter?.StartTime ?? DateTime.Now;
		public DateTime FilterEndTime => Filter?.EndTime ?? DateTime.Now;

		private ICommand UpdateCommand { get; }

		public async void OpenReportAll()
		{
			// The title gets the date range in dd.MM.yyyy HH:mm format, then the selection filter
			// and the view filter on their own lines. Each of those two filters is truncated to
			// 255 characters.
			string title = "Архив событий";

			if (HasFilter)
			{
				title += $" от {FilterStartTime:dd.MM.yyyy HH:mm} до {FilterEndTime:dd.MM.yyyy HH:mm}";
			}

			// Without a filter there is no advanced filter description to add.
			string advFilterInfo = Filter?.GetAdvancedFilterString();
			if (!String.IsNullOrEmpty(advFilterInfo))
			{
				title += "\nФильтр выборки: " + advFilterInfo.TruncateIfLongerThan(255);
			}

			string viewFilter = GridTools.GetViewFilterString("");
			if (!String.IsNullOrEmpty(viewFilter))
			{
				title += "\nФильтр просмотра: " + viewFilter.TruncateIfLongerThan(255);
			}

			// The rows come from the view's CurrentCollection. Without a view, a null list is
			// passed.
			await _shell.OpenReportInNewTab(_view?.CurrentCollection.ToList(), title, "Архив событий");
		}

		public async void Update()
		{
			// UpdateAsync lets query exceptions propagate, and they are logged here because they
			// must not escape an async void method.
			try
			{
				await UpdateAsync(Filter);
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Ошибка запроса архива событий");
			}
		}

		public async void UpdateEventNotes(TmUnionEventProxy item)
		{
			var doc = _infr.MakeDocumentByIoC<IEventNotesEditor>().SetInput(item);
			// Returning on a cancelled dialog leaves both the database and the row untouched.
			if (!await GetRelevantModalService().ShowAsync(doc, $"Заметки к событию от {item.Time}"))
				return;
			
			try
			{
				string tagName;
				if (item.IsTmEvent)
				{
					tagName = FindTagName(doc.TagId);
					// Notes are written to the database and then published. The in-memory fields
					// change only after both calls succeed, so a failure leaves the row showing
					// its old notes.
					var dto = EventNotesUtil.Create(item.TmEvent, doc.Comment, doc.Time, doc.TagId, tagName);
					await _infr.DbService.AddOrUpdateTmEventNotes(dto);
					await _infr.MqService.PublishTmEventNotes(dto);

					item.TmEvent.NoteComment = doc.Comment;
					item.TmEvent.NoteTime = doc.Time;
					item.TmEvent.NoteTagId = doc.TagId;
					item.NoteTagName = tagName;
				}
				else
				{
					tagName = FindTagName(doc.TagId);
					var dto = EventNotesUtil.Create(item.UserAction, doc.Comment, doc.Time, doc.TagId, tagName);
					await _infr.DbService.AddOrUpdateUserActionNotes(dto);
					await _infr.MqService.PublishUserActionNotes(dto);

					item.UserAction.NoteComment = doc.Comment;
					item.UserAction.NoteTime = doc.Time;
					item.UserAction.NoteTagId = doc.TagId;
					item.NoteTagName = tagName;
				}
				
				// The proxy exposes note properties derived from the underlying event or action,
				// so each one is raised by hand after the fields change.
				item.NotifyOfPropertyChange(() => item.NoteComment);
				item.NotifyOfPropertyChange(() => item.NoteTime);
				item.NotifyOfPropertyChange(() => item.NoteTagId);
				item.NotifyOfPropertyChange(() => item.NoteTagName);
				item.NotifyOfPropertyChange(() => item.HasNote);
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Ошибка записи заметок к событию {time}", item.Time);
				ShowToastError($"Ошибка записи заметок к событию {item.Time}: {ex.Message}");
			}
		}

		private string FindTagName(Guid? tagId)
		{
			// Returns null both for a missing tag id and for an id absent from
			// DataContext.EventTags.
			return tagId != null && _infr.DataContext.EventTags.TryGetValue(tagId.Value, out var tag)
				? tag.Name
				: null;
		}
		
		public async void OpenSchemeByTmAddrInLocation(DocumentOpenLocation location, TmUnionEventProxy item)
		{
			// Rows without a parsable address are ignored silently, and OpenChart and OpenReport
			// use the same check.
			if (!item.HasTmAddr)
				return;
			if (!TmAddr.TryParse(item.TmAddrString, out var tma))
				return;

			await OpenSchemeInLocation(location, tma);
		}

		public async void OpenSchemeByEquipmentInLocation(DocumentOpenLocation location, TmUnionEventProxy item)
		{
			// ExtraId comes only from a user action. Event rows have no UserAction, so nothing
			// opens for them.
			var extraId = item.UserAction?.ExtraId;
			if (item.HasActionEquipment && extraId != null)
				await OpenSchemeInLocation(location, extraId.Value);
		}

		public async void OpenDocumentInLocation(DocumentOpenLocation location, TmUnionEventProxy item)
		{
			var extraId = item.UserAction?.ExtraId;
			if (item.HasActionDocument && extraId != null)
				await TryOpenDocumentInLocation(location, extraId.Value);
		}

		public void OpenChart(TmUnionEventProxy item)
		{
			if (!item.HasTmAddr)
				return;
			if (TmAddr.TryParse(item.TmAddrString, out var tma))
			{
				_shell.OpenChartInNewTab(tma);
			}
		}
		
		public async void OpenReport(TmUnionEventProxy item)
		{
			if (!item.HasTmAddr)
				return;
			if (TmAddr.TryParse(item.TmAddrString, out var tma))
			{
				await _shell.OpenReportInNewTab(tma);
			}
		}

		public void OpenNearestEvents(TmUnionEventProxy item, NearestEventsContext context)
		{
			// Without a parsable address, nearest events are requested by time alone, with a null
			// address and class 0. User-action rows also pass class 0.
			if (item.HasTmAddr && TmAddr.TryParse(item.TmAddrString, out var tma))
			{
				_shell.OpenEventsArchiveInNewTab(item.Time, context, tma, item.TmEvent?.TmClassId ?? 0);
			}
			else
			{
				_shell.OpenEventsArchiveInNewTab(item.Time, context, null, 0);
			}
		}

		#endregion UpdateCommand

		public GridToolsViewModel GridTools { get; }

		private ICommand ToggleFilterCommand { get; }

		#endregion Commands

		protected override ICustomTools CreateToolsForExportToWorkspaceBar()
		{
			// The workspace bar tools hold a reference to this document.
			return new EventsArchiveTools(this);
		}

		public override IList<ItemBase> CollectToolMenu()
		{
			// The tool menu consists only of the grid tool commands.
			return GridTools.CollectMenu();
		}
	}
}
