/*
 * Keeps a bounded, optionally filtered list of telemetry events and user actions, and tracks which
 * entries are unacknowledged locally and which on the server. Incoming batches pass through
 * RegisterNewEvents, which numbers the accepted items, trims the oldest entries when the cap would
 * be exceeded, and appends the batch. It then recomputes the importance digests and newest-unacked
 * tails in ProceedUnackedItems and posts CollectionChanged to the UI thread. Acknowledge methods
 * call the data API first and then mark proxies locally acked, drop them from the unacked list and
 * recompute. Three lock objects split the state: one serializes batch writers, one guards the
 * lists and digests, and one guards the server-unacked set. Where both of the last two are held,
 * the items lock is taken first, and events are raised outside the locks.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Belbeno.Oik.Tm;
using Serilog.Events;

namespace AppBaseNs.TmServices
{
	public class TmEventMonitor : ITmEventMonitor, IEventsDigestProvider
	{

		/// <summary>
		/// Serializes whole batches, so the NextItemNum increments and the trim-then-append
		/// sequence of one batch never interleave with another batch.
		/// </summary>
		private readonly object _itemsWriterSynchronizer = new object();
		/// <summary>
		/// Ordered oldest first: trimming removes from index 0 and new proxies are appended at the
		/// end.
		/// </summary>
		private readonly List<TmUnionEventProxy> _items = new List<TmUnionEventProxy>();
		/// <summary>
		/// Guards _items, _unackedList, both tail lists and both digests.
		/// </summary>
		private readonly object _itemsSynchronizer = new object();

		/// <summary>
		/// Локально неподтвержденные события (синхронизированы со списком монитора)
		/// </summary>
		private readonly List<TmUnionEventProxy> _unackedList = new List<TmUnionEventProxy>();

		/// <summary>
		/// Holds up to ten of the newest unacked telemetry events, newest first, as rebuilt by
		/// ProceedUnackedItems; the user-action tail below works the same way.
		/// </summary>
		private readonly List<TmUnionEventProxy> _unackedTmEventTailList = new List<TmUnionEventProxy>();
		private readonly List<TmUnionEventProxy> _unackedUserActionTailList = new List<TmUnionEventProxy>();
		// Неподтвержденные со стороны сервера
		private readonly HashSet<TmEvent> _serverUnacked = new HashSet<TmEvent>();
		/// <summary>
		/// Guards _serverUnacked. When nested with _itemsSynchronizer, this lock is always the
		/// inner one.
		/// </summary>
		private readonly object _serverUnackedSynchronizer = new object();

		/// <summary>
		/// Очищаемая пачка сообщений каждый раз, когда количество превысит допустимый предел
		/// </summary>
		private const int ExtraRemoveCount = 100;

		public TmEventMonitor(TmEventBroker broker, TmEventBrokerDto.Monitor dto,
			UserSettingsDto userSettings)
		{
			_broker = broker;
			_dataApi = broker.Api;

			// With a null dto only the broker and API are set, and ItemCountMax keeps its default
			// of 0, which disables trimming.
			if (dto == null) return;

			Id = dto.Id;
			Name = dto.Name;
			DeleteBan = dto.DeleteBan;
			UseSound = dto.UseSound;
			UseFilter = dto.UseFilter;
			Filter = dto.Filter;
			NeedAckTypes = dto.NeedAckTypes;
			// Zero means no cap; it stays zero when the setting is neither V1000 nor V5000.
			ItemCountMax = 0;
			// The dev-only flag overrides the user setting with a fixed cap of 110 and skips the
			// switch.
			if (JoFeature.IsMyDevOnly)
			{
				ItemCountMax = 110;
				return;
			}
			else
			{
				switch (userSettings.MonitorEventCountMax)
				{
					case SettingsMonitorEventCountMax.V1000: ItemCountMax = 1000; break;
					case SettingsMonitorEventCountMax.V5000: ItemCountMax = 5000; break;
				}
			}
		}

		private readonly TmEventBroker _broker;
		private readonly IOikDataApi _dataApi;
		private EventsDigest _unackedTmEventDigest;
		private EventsDigest _unackedUserActionDigest;

		public int ItemCountMax { get; }
		public string Id { get; set; } 
		public string Name { get; set; }
		public bool DeleteBan { get; set; } 
		public bool UseSound { get; set; }
		internal bool UseSoundInternal { get; set; }
		public bool UseFilter { get; set; } 
		public TmEventFilter Filter { get; set; }
		/// <summary>
		/// The filter applies only when it exists and is switched on.
		/// </summary>
		public bool IsFilterOn => Filter != null && UseFilter;
		public TmEventTypes NeedAckTypes { get; set; }
		/// <summary>
		/// Incremented once per accepted item and stored as its LocalNum, so tails can be compared
		/// by number; Clear resets it to 0.
		/// </summary>
		public int NextItemNum { get; private set; }


		#region IEventsDigestProvider

		/// <summary>
		/// Forwards provider subscriptions to UnackedTmEventDigestChanged, so the provider exposes
		/// only the telemetry-event digest, never the user-action one.
		/// </summary>
		event TmEventsDigestEventHandler IEventsDigestProvider.DigestChanged
		{
			add => UnackedTmEventDigestChanged += value;
			remove => UnackedTmEventDigestChanged -= value;
		}

		EventsDigest IEventsDigestProvider.GetDigest() => GetUnackedTmEventDigest();

		#endregion


		public IEventsDigestProvider UnackedDigestProvider => this;

		public event TmEventsDigestEventHandler UnackedTmEventDigestChanged;
		public event TmEventsDigestEventHandler UnackedUserActionDigestChanged;
		public event TmEventsTailListEventHandler UnackedTmEventTailListChanged;
		public event TmEventsTailListEventHandler UnackedUserActionTailListChanged;
		public event NotifyCollectionChangedEventHandler CollectionChanged;


		/// <summary>
		/// Empties all lists and the server set, then recomputes, which raises digest and tail
		/// events for the now-empty state; no CollectionChanged is raised here.
		/// </summary>
		public void Clear()
		{
			NextItemNum = 0;
			lock (_itemsSynchronizer)
			{ 
				_items.Clear();
				_unackedList.Clear();
			}
			lock (_serverUnackedSynchronizer)
			{
				_serverUnacked.Clear();
			}
			ProceedUnackedItems();
		}


		/// <summary>
		/// Добавление пришедших из сервиса событий
		/// </summary>
		/// <param name="events">Массив событий, пришедший из сервиса после запроса новых событий</param>
		internal void RegisterNewEvents(IEnumerable<TmEvent> events)
		{
			// The private overload uses a null events argument to select the user-action branch,
			// so a null batch is rejected here.
			if (events == null) return;
			RegisterNewEvents(events, null);
		}

		/// <summary>
		/// Добавление пришедших из сервиса действий пользователя
		/// </summary>
		/// <param name="userActions">Массив действий, пришедший из сервиса после запроса новых событий</param>
		internal void RegisterNewEvents(IEnumerable<TmUserAction> userActions)
		{
			if (userActions == null) return;
			RegisterNewEvents(null, userActions);
		}

		/// <summary>
		/// Добавление событий или действий пользователя, пришедших из сервиса
		/// </summary>
		/// <param name="events">События, пришедшие из сервиса</param>
		/// <param name="userActions">Действия пользователя, пришедшие из сервиса</param>
		private void RegisterNewEvents(IEnumerable<TmEvent> events, IEnumerable<TmUserAction> userActions)
		{
			lock (_itemsWriterSynchronizer)
			{
				RegisterNewEventsCore(events, userActions);
			}
		}

		/// <summary>
		/// Proxies are built outside the items lock. When events is non-null, any user actions
		/// passed alongside are ignored.
		/// </summary>
		private void RegisterNewEventsCore(IEnumerable<TmEvent> events, IEnumerable<TmUserAction> userActions)
		{
			List<TmUnionEventProxy> newEventProxies = null;
			if (events != null)
			{
				foreach (TmEvent ev in events)
				{
					if (!IsConform(ev)) continue;

					// Items rejected by the filter consume no number. A number is still used up if
					// the item is later dropped by the skip step.
					var proxy = new TmUnionEventProxy(this, ev) { LocalNum = ++NextItemNum };
					AddToList(ref newEventProxies, proxy);
				}
			}
			else
			{
				foreach (TmUserAction ev in userActions)
				{
					if (!IsConform(ev)) continue;

					var proxy = new TmUnionEventProxy(this, ev) { LocalNum = ++NextItemNum };
					AddToList(ref newEventProxies, proxy);
				}
			}

			// If nothing passed the filter, no lock is taken, nothing is recomputed and no
			// notification goes out.
			if (newEventProxies == null) return;

			int itemRemovedCount = 0;

			lock (_itemsSynchronizer)
			{
				lock (_serverUnackedSynchronizer)
				{
					// Если количество элементов не превысит допустимый предел - добавим полностью.
					// В противном случае - освободим необходимую пачку с запасом.
					if (ItemCountMax > 0 && _items.Count + newEventProxies.Count > ItemCountMax)
					{
						// Frees the overflow plus a reserve of 100. Example: cap 1000, 990 held,
						// 30 new gives 990+30-1000+100 = 120 removed, leaving 870, then 900 after
						// the append.
						itemRemovedCount = _items.Count + newEventProxies.Count - ItemCountMax + ExtraRemoveCount;
						if (itemRemovedCount > _items.Count)
							itemRemovedCount = _items.Count;

						if (itemRemovedCount > 0)
						{
							TmUnionEventProxy[] removedItems = new TmUnionEventProxy[itemRemovedCount];
							_items.CopyTo(0, removedItems, 0, itemRemovedCount);
							_items.RemoveRange(0, itemRemovedCount);
							foreach (var item in removedItems)
							{
								// Removed entries also leave the unacked list and the server set,
								// so they stop counting toward digests and server acknowledgement.
								_unackedList.Remove(item);
								if (item.IsTmEvent) _serverUnacked.Remove(item.TmEvent);
							}
						}

						// В редком случае, когда добавляемые события (newEvents) больше допустимого предела,
						// добавляем только последнюю (самую свежую) порцию
						var skipCount = newEventProxies.Count - ItemCountMax + _items.Count;
						// Example: cap 1000, 50 held, 1200 new. All 50 are removed (120+...
						// clamped to 50), skipCount = 1200-1000+0 = 200, and the newest 1000 are
						// kept.
						if (skipCount > 0)
						{
							JoLog.Write(LogEventLevel.Information, 2, 10, () => $"EventMonitor {Name}: Skip events = {skipCount}");
							newEventProxies.RemoveRange(0, skipCount);
						}
					}

					// Разместим в конец списка монитора
					foreach (var proxy in newEventProxies)
					{
						_items.Add(proxy);
						// Only proxies not yet locally acked enter _unackedList. A telemetry event
						// also enters the server set, but only if the event itself is not acked.
						if (!proxy.IsLocalAcked)
						{
							_unackedList.Add(proxy);
							if (proxy.IsTmEvent && !proxy.TmEvent.IsAcked)
								_serverUnacked.Add(proxy.TmEvent);
						}
					}
				}
			}

			// Вычислим сводку и хвосты неподтвержденных записей
			ProceedUnackedItems();

			// Front removal shifts every remaining index, so a trim is reported as Reset;
			// otherwise one Add carries the appended batch.
			if (itemRemovedCount > 0)
			{
				NotifyCollectionChangedEventArgs e = new(NotifyCollectionChangedAction.Reset);
				OnCollectionChanged(e);
			}
			else
			{
				NotifyCollectionChangedEventArgs e =
					new(NotifyCollectionChangedAction.Add, newEventProxies);
				OnCollectionChanged(e);
			}
		}


		/// <summary>
		/// Linear scan that updates only the first proxy whose Elix matches and then stops. An
		/// unknown Elix changes nothing, and no CollectionChanged is raised.
		/// </summary>
		internal void RegisterNotes(TmEventNotesDto dto)
		{
			lock (_itemsSynchronizer)
			{
				foreach (var pr in _items)
				{
					if (pr.IsTmEvent && pr.TmEvent.Elix == dto.Elix)
					{
						pr.TmEvent.NoteComment = dto.Comment;
						pr.TmEvent.NoteTime = dto.Time;
						pr.TmEvent.NoteTagId = dto.TagId;
						pr.NoteTagName = dto.TagName;
						return;
					}
				}
			}
		}


		/// <summary>
		/// Same as the event overload, but matches user actions by Id.
		/// </summary>
		internal void RegisterNotes(UserActionNotesDto dto)
		{
			lock (_itemsSynchronizer)
			{
				foreach (var pr in _items)
				{
					if (pr.IsUserAction && pr.UserAction.Id == dto.Id)
					{
						pr.UserAction.NoteComment = dto.Comment;
						pr.UserAction.NoteTime = dto.Time;
						pr.UserAction.NoteTagId = dto.TagId;
						pr.NoteTagName = dto.TagName;
						return;
					}
				}
			}
		}



		#region Methods used by TmEventBroker

		/// <summary>
		/// Prunes entries the server now reports as acked, then unions the rest into the caller's
		/// set, which can accumulate across monitors.
		/// </summary>
		internal void CollectServerUnackedEvents(HashSet<TmEvent> unackedEvents)
		{
			lock (_serverUnackedSynchronizer)
			{
				// Для начала удалим все подтвержденные на сервере события
				_serverUnacked.RemoveWhere(ev => ev.IsAcked);

				// Объединим с другими мониторами
				foreach (TmEvent ev in _serverUnacked)
					if (!unackedEvents.Contains(ev))
						unackedEvents.Add(ev);
			}
		}

		/// <summary>
		/// Регистрирует подтвержденные на сервере события.
		/// Остальные подтверждения обрабатываются локально, синхронно со списком монитора (_unackedList).
		/// </summary>
		/// <param name="ackedEvents">Список алармов, подтвержденных на сервере, по которым был запрос подтверждения</param>
		internal void RegisterServerAcked(List<TmEvent> ackedEvents)
		{
			// Touches only the server set; local ack state, tails and digests are left unchanged.
			lock (_serverUnackedSynchronizer)
			{
				foreach (var ev in ackedEvents) 
					_serverUnacked.Remove(ev);
			}
		}

		#endregion Methods used by TmEventBroker



		#region 		Запросы пользователя, ассоциированные с монитором

		/// <summary>
		/// Подтверждение события на сервере и локально
		/// (IsLocalAcked = true и удаление из _unackedList)
		/// </summary>
		/// <param name="item">Подтверждаемое событие</param>
		public async Task AckItem(TmUnionEventProxy item)
		{
			if (item == null)
				return;

			// User actions make no server call and are only acked locally below.
			if (item.IsTmEvent)
			{
				// Status changes and alarms are acked for the whole tag at once. Then every
				// unacked event with the same type and address is acked on the server and locally.
				if (item.TmEvent.Type == TmEventTypes.StatusChange ||
				    item.TmEvent.Type == TmEventTypes.Alarm)
				{
					// Подтвердить каждое событие будет сложновато, если аналоговых по TS будет больше нескольких значений
					// то будет цикл, размер которого увеличится в разы
					// Поэтому сначала подтвердим TS целиком
					// Запрос будет иметь из себя только одну команду на сервер
					if
						(TmAddr.TryParse(item.TmEvent.TmAddrString, out TmAddr addr))
						await _dataApi.AckTag(addr);


					// The snapshot is taken under the lock, and the awaits happen outside it,
					// because C# does not allow await inside a lock statement.
					TmUnionEventProxy[] kinItems;
					lock (_itemsSynchronizer)
					{
						kinItems = _unackedList.Where(it => it.IsTmEvent &&
						                                    it.TmEvent.Type == item.TmEvent.Type &&
						                                    it.TmEvent.TmAddrString == item.TmEvent.TmAddrString).ToArray();
					}

					// Разошлем запросы на подтверждение всего семейства этих ТС
					foreach (var k in kinItems)
						await ServerAck(k.TmEvent);

					// И локально подтвердим все развернутые строки монитора
					lock (_itemsSynchronizer)
					{
						foreach (var k in kinItems)
						{
							k.IsLocalAcked = true;
							_unackedList.Remove(k);
						}
					}
				} else 
				{
					await ServerAck(item.TmEvent);
                }
			}

			// Runs for every item kind. Removing an item already removed with its kin is a no-op
			// on List.
			item.IsLocalAcked = true;
			lock (_itemsSynchronizer)
			{
				_unackedList.Remove(item);
			}
			ProceedUnackedItems();
		}

		/// <summary>
		/// Подтверждение всех событий, локально и на сервере (ВСЕХ, а не только ассоциированных с монитором)
		/// </summary>
		public async Task AckAll()
		{
			// Серверные подтверждения всех статусов и аналогов
			await Task.WhenAll(
				_dataApi.AckAllStatuses(),
				_dataApi.AckAllAnalogs());

			// Запомним неподтвержденные события монитора
			TmUnionEventProxy[] items;
			// Only entries unacked at this moment are acked; items registered while the server
			// calls run stay unacked.
			lock (_itemsSynchronizer)
			{
				items = _unackedList.ToArray();
			}

			// Подтвердим на сервере события, для которых разрешено общее подтверждение
			await _dataApi.AckEvents(
				items
					.Where(item => item.IsTmEvent &&
					               IsGlobalAckAllowedForTmEvent(item.TmEvent))
					.Select(item => item.TmEvent)
					.ToList());

			// Every snapshot item is acked locally, including user actions and events excluded
			// from the server ack by IsGlobalAckAllowedForTmEvent.
			lock (_itemsSynchronizer)
			{
				// Локально подтвердим записи монитора
				foreach (var item in items)
				{
					item.IsLocalAcked = true;
					_unackedList.Remove(item);
				}
			}
			ProceedUnackedItems();
		}

		/// <summary>
		/// Запрашивает у сервера подтверждение события
		/// </summary>
		/// <param name="tmEvent">Подтверждаемое событие</param>
		public Task<bool> ServerAck(TmEvent tmEvent)
		{
			return tmEvent == null
				? Task.FromResult(false)
				: _dataApi.AckEvent(tmEvent);
		}

		/// <summary>
		/// Returns false only for a status event with a non-negative class id whose class is found
		/// and forbids global ack. Unknown classes and non-status events are allowed.
		/// </summary>
		private bool IsGlobalAckAllowedForTmEvent(TmEvent tmEvent)
		{
			return !(tmEvent.TmClassId >= 0 
			         && tmEvent.TmAddrType == TmType.Status
			         && _broker.Infr.DataContext.TmStatusesClasses.TryGetValue(tmEvent.TmClassId, out TmClassStatus classInfo) 
			         && !classInfo.IsGlobalAckAllowed);
		}

		
		/// <summary>
		/// Returns false when deletion is banned (an alert is shown) or when the item is not yet
		/// locally acked, so unacked entries cannot be removed.
		/// </summary>
		public bool RemoveItem(TmUnionEventProxy item)
		{
			if (AlertIfDeleteBan())
				return false;

			if (!RemoveItemCore(item, true))
				return false;

			return true;
		}

		private bool RemoveItemCore(TmUnionEventProxy item, bool notify)
		{
			if (!item.IsLocalAcked)
				return false;

			lock (_itemsSynchronizer)
			{
				_items.Remove(item);
				_unackedList.Remove(item);
			}

			if (item.IsTmEvent)
			{
				lock (_serverUnackedSynchronizer)
				{
					_serverUnacked.Remove(item.TmEvent);
				}
			}

			if (notify)
			{
				// The index is -1 because the item's former position is not tracked.
				var e = new NotifyCollectionChangedEventArgs(
					NotifyCollectionChangedAction.Remove, item, -1);
				OnCollectionChanged(e);
			}

			return true;
		}

		/// <summary>
		/// The ban is checked once for the whole batch. Items are removed without individual
		/// notifications, and a single Remove event lists only those actually removed; nothing is
		/// raised if none were.
		/// </summary>
		public void RemoveRange(IEnumerable<TmUnionEventProxy> items)
		{
			if (items == null)
				return;

			if (AlertIfDeleteBan())
				return;

			List<TmUnionEventProxy> removedItems = null;
			foreach (TmUnionEventProxy item in items)
				if (RemoveItemCore(item, false))
					AddToList(ref removedItems, item);

			if (removedItems == null)
				return;

			var e = new NotifyCollectionChangedEventArgs(
				NotifyCollectionChangedAction.Remove, removedItems);
			OnCollectionChanged(e);
		}

		public void RemoveAllAcked()
		{
			if (AlertIfDeleteBan())
				return;

			IEnumerable<TmUnionEventProxy> removedItems;
			lock (_itemsSynchronizer)
			{
				// The snapshot is taken under the lock because RemoveRange takes the same lock per
				// item.
				removedItems = _items.Where(it => it.IsLocalAcked)
					.ToArray();
			}
			RemoveRange(removedItems);
		}

		private bool AlertIfDeleteBan()
		{
			if (!DeleteBan) return false;

			_broker.Infr.WindowModalService.Alert("В данном мониторе запрещено удалять события");
			return true;
		}

		#endregion



		#region                                Вспомогательные методы

		/// <summary>
		/// Вывод списка событий монитора
		/// </summary>
		public IList<TmUnionEventProxy> GetItems()
		{
			// Returns a copy, so callers can enumerate it without holding the lock.
			lock (_itemsSynchronizer)
			{
				return _items.ToArray();
			}
		}

		public EventsDigest GetUnackedTmEventDigest()
		{
			lock (_itemsSynchronizer)
				return _unackedTmEventDigest;
		}

		/// <summary>
		/// Returns only the importance flags of the telemetry digest.
		/// </summary>
		public TmEventImportances GetUnackedTmEventDigest2()
		{
			lock (_itemsSynchronizer)
				return _unackedTmEventDigest.Unacked;
		}

		public EventsDigest GetUnackedUserActionDigest()
		{
			lock (_itemsSynchronizer)
				return _unackedUserActionDigest;
		}

		public IList<TmUnionEventProxy> GetUnackedTmEventTailList()
		{
			lock (_itemsSynchronizer)
				return _unackedTmEventTailList.ToArray();
		}

		public IList<TmUnionEventProxy> GetUnackedUserActionTailList()
		{
			lock (_itemsSynchronizer)
				return _unackedUserActionTailList.ToArray();
		}

		
		/// <summary>
		/// Вычисление флагов важности и хвостов неподтвержденных событий
		/// </summary>
		private void ProceedUnackedItems()
		{
			var newTmEventFlags = TmEventImportances.None;
			var newUserActionFlags = TmEventImportances.None;
			List<TmUnionEventProxy> newTmEventList = null;
			List<TmUnionEventProxy> newUserActionList = null;
			bool newTmEventTailNotEqual = false;
			bool newUserActionTailNotEqual = false;

			lock (_itemsSynchronizer)
			{
				bool completedFirstTenTmEvent = false;
				bool completedFirstTenUserAction = false;
				// Walks newest to oldest. For each kind it ORs importance flags and keeps up to
				// ten newest entries. A kind is finished once it has ten entries and all flags
				// (Any); the scan stops when both kinds are finished. Example: with ten events but
				// not all flags seen, older events are still scanned to OR flags while the list
				// stays at ten.
				for (int z = _unackedList.Count - 1; z >= 0; z--)
				{
					TmUnionEventProxy item = _unackedList[z];
					if (!item.IsLocalAcked)
					{
						if (item.IsTmEvent)
						{
							if (!completedFirstTenTmEvent)
							{
								newTmEventFlags |= item.ImportanceFlag;
								// After AddToList the list is non-null, because item is non-null
								// here.
								if (newTmEventList == null || newTmEventList.Count < 10) 
									AddToList(ref newTmEventList, item);
								if (newTmEventList.Count == 10 && newTmEventFlags == TmEventImportances.Any) 
									completedFirstTenTmEvent = true;
							}
						}
						else
						{
							if (!completedFirstTenUserAction)
							{
								newUserActionFlags |= item.ImportanceFlag;
								if (newUserActionList == null || newUserActionList.Count < 10) 
									AddToList(ref newUserActionList, item);
								if (newUserActionList.Count == 10 && newUserActionFlags == TmEventImportances.Any) 
									completedFirstTenUserAction = true;
							}
						}

						if (completedFirstTenTmEvent && completedFirstTenUserAction)
							break;
					}
				} // for

				// Проверим корректность изменения хвостов
				// (сравнение не по равенству ссылок, т.к. массивы пересоздаются каждый раз)
				newTmEventTailNotEqual = !IsEqual(_unackedTmEventTailList, newTmEventList);
				// Tails are compared by LocalNum sequence, so an unchanged tail raises no event.
				newUserActionTailNotEqual = !IsEqual(_unackedUserActionTailList, newUserActionList);
			}

			// The setters run outside the lock; each takes it again briefly and raises its event
			// only on a real change.
			SetUnackedTmEventDigest(newTmEventFlags);
			if (newTmEventTailNotEqual)
				SetUnackedTmEventTailList(newTmEventList);
			SetUnackedUserActionDigest(newUserActionFlags);
			if (newUserActionTailNotEqual)
				SetUnackedUserActionTailList(newUserActionList);
		}

		/// <summary>
		/// Проверка совпадения номеров событий в списках
		/// </summary>
		private static bool IsEqual(IReadOnlyList<TmUnionEventProxy> list1,
			IReadOnlyList<TmUnionEventProxy> list2)
		{
			// Null and empty lists count as equal. Otherwise lists are equal when their LocalNums
			// match position by position, e.g. [7,5] vs [7,5] is true and [7,5] vs [8,7] is false.
			var len1 = list1?.Count ?? 0;
			var len2 = list2?.Count ?? 0;
			if (len1 != len2)
				return false;

			if (len2 == 0)
				return true;

			for (int z = 0; z < len2; z++)
				if (list1[z].LocalNum != list2[z].LocalNum)
					return false;

			return true;
		}

		/// <summary>
		/// Установить новые флаги фильтра.
		/// То , что совпадает со старыми не отсылать
		/// </summary>
		private void SetUnackedTmEventDigest(TmEventImportances newFlags)
		{
			EventsDigest newDigest;
			lock (_itemsSynchronizer)
			{
				// Unchanged flags mean no event and no sound update.
				if (_unackedTmEventDigest.Unacked == newFlags) return;

				_unackedTmEventDigest.Unacked = newFlags;
				newDigest = _unackedTmEventDigest;
			}

			// Sound flags are pushed to the broker only when UseSoundInternal is set.
			if (UseSoundInternal)
				_broker.UpdateSoundDigestFromEvents(newDigest.Unacked);
			
			UnackedTmEventDigestChanged?.Invoke(this, new(newDigest));
		}

		/// <summary>
		/// Установить новые флаги фильтра.
		/// То , что совпадает со старыми не отсылать
		/// </summary>
		private void SetUnackedUserActionDigest(TmEventImportances newFlags)
		{
			EventsDigest newDigest;
			lock (_itemsSynchronizer)
			{
				if (_unackedUserActionDigest.Unacked == newFlags) return;

				_unackedUserActionDigest.Unacked = newFlags;
				newDigest = _unackedUserActionDigest;
			}

			UnackedUserActionDigestChanged?.Invoke(this, new(newDigest));
		}

		/// <summary>
		/// Refills the existing list instance rather than replacing it; the event receives newList
		/// itself, which may be null.
		/// </summary>
		private void SetUnackedTmEventTailList(IList<TmUnionEventProxy> newList)
		{
			lock (_itemsSynchronizer)
			{
				_unackedTmEventTailList.Clear();
				if (newList != null)
				{
					foreach (var item in newList)
						_unackedTmEventTailList.Add(item);
				}
			}
			UnackedTmEventTailListChanged?.Invoke(this, new(newList));
		}

		private void SetUnackedUserActionTailList(IList<TmUnionEventProxy> newList)
		{
			lock (_itemsSynchronizer)
			{
				_unackedUserActionTailList.Clear();
				if (newList != null)
				{
					foreach (var item in newList)
						_unackedUserActionTailList.Add(item);
				}
			}
			UnackedUserActionTailListChanged?.Invoke(this, new(newList));
		}

		private bool IsConform(TmEvent ev)
		{
			// With the filter off, every event is accepted.
			return !IsFilterOn || Filter.IsConform(ev);
		}

		private bool IsConform(TmUserAction ev)
		{
			return !IsFilterOn || Filter.IsConform(ev);
		}

		/// <summary>
		/// Null items are ignored. The list is created lazily, so a null list tells callers nothing
		/// was added.
		/// </summary>
		private static void AddToList(ref List<TmUnionEventProxy> list, TmUnionEventProxy item)
		{
			if (item == null)
				return;

			if (list == null)
				list = new List<TmUnionEventProxy>();

			list.Add(item);
		}

		/// <summary>
		/// Уведомление об изменении коллекции в UI-потоке
		/// </summary>
		private void OnCollectionChanged(NotifyCollectionChangedEventArgs ea)
		{
			// The handler is captured once, and the call is posted asynchronously through
			// Caliburn.Micro, so this method returns before subscribers run.
			var handler = CollectionChanged;
			if (handler == null) return;

			Caliburn.Micro.Execute.BeginOnUIThread(() => handler(this, ea));
		}

		#endregion Вспомогательные методы

	}
}
