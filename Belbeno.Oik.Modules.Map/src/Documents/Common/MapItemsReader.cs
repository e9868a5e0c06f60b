/*
 * Loads the entities of one map in the background and hands them to the owner. A producer thread
 * takes the cached items of this map, plus shared items with map id -2 when asked, creates an
 * entity per item, counts it as pending and queues its XML loading on the thread pool. Each worker
 * decrements the counter and signals an auto-reset event. A second thread waits on that event
 * until the producer is done and nothing is pending, then disposes the event, runs each entity's
 * third phase on the UI thread and passes the list on. Cancellation, by the caller or by the first
 * worker exception, records one error and skips the hand-over.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using AppBaseNs.Threads;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Map.DataServices;
using Belbeno.Oik.Modules.Map.Interfaces;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Map.Documents.Common {
	// Процесс загрузки данных выглядит следующим образом:
	// 0. Чтение из БД ОИК данных о объектах карты.
	// 1. Создание объектов карты по загруженным мета-данным.
	// 2. Загрузка данных объектов из XML-представления.
	// 3. Разрешение ссылок,
	//    следует учесть тот факт что ссылки могут быть и на объекты, не входящие в текущую загрузку, например в случае когда
	//    система показывает на одной карте объекты из разных карт.
	internal class MapItemsReader {
		#region Fields and properties

		private readonly IMapItemsReaderContext _owner;
		private readonly List<MapEntity> _entities = new List<MapEntity>();
		private readonly int _mapId;

		/// <summary>
		/// First error or cancellation reason; once set, later ones are ignored and CompleteLoading
		/// hands nothing over.
		/// </summary>
		private System.Exception _error;
		private bool _cancellationPending;
		/// <summary>
		/// True only when cancellation came from the public CancelAsync rather than from a worker
		/// error.
		/// </summary>
		private bool _cancelled;

		/// <summary>
		/// Items queued but not yet finished, changed with Interlocked because workers run
		/// concurrently.
		/// </summary>
		private int _pendingMetaItemsCounter;
		private bool _metaItemsProcessorComplete;
		private bool _synchronizationComplete;

		private readonly object _entitiesSynchronizer = new object();
		private readonly object _errorSynchronizer = new object();

		/// <summary>
		/// Auto-reset, so several Set calls before a wait wake the synchronization thread once;
		/// that thread therefore re-checks its condition after every wake.
		/// </summary>
		private readonly AutoResetEvent _synchronizationEvent = new AutoResetEvent(false);

		#endregion


		#region Construction and destruction

		public MapItemsReader(IMapItemsReaderContext owner) {
			_owner = owner;
			_mapId = owner.MapId;
		}


		#endregion


		#region Public methods

		public void ReadAsync() {
			// A map id of zero or below starts nothing, so the owner never receives SetEntities.
			if (_mapId <= 0) {
				return;
			}
			AppBaseNs.Threads.ThreadsHelper.StartBackgroundThread(MetaItemsProcessorThread);
			AppBaseNs.Threads.ThreadsHelper.StartBackgroundThread(SynchronizationThread);
		}


		#endregion


		#region Thread delegates

		private void MetaItemsProcessorThread() {
			foreach (var metaItem in GetMetaItems()) {
				if (_cancellationPending) {
					break;
				}
				var entity = CreateEntity(metaItem);
				if (entity == null) {
					continue;
				}
				var entityWithMetaData = new EntityWithMetaData(entity, metaItem);
				AddEntity(entity);
				// Incremented before queuing, so the counter cannot reach zero while this item is
				// still to run.
				Interlocked.Increment(ref _pendingMetaItemsCounter);
				ThreadPool.QueueUserWorkItem(ProceedItemThread, entityWithMetaData);
			}
			// Set before signalling so the woken synchronization thread sees it; without this
			// signal it could keep waiting after the last item has finished.
			_metaItemsProcessorComplete = true;
			_synchronizationEvent.Set();
		}

		private void ProceedItemThread(object state) {
			Exception error = null;
			// After cancellation items are not loaded but are still counted down and signalled, so
			// the counter still drains to zero.
			if (!_cancellationPending) {
				try {
					EntityWithMetaData entityWithMetaData = (EntityWithMetaData) state;
					string xml = entityWithMetaData.MetaItem.DataXml;
					entityWithMetaData.Entity.LoadFromXmlStringAsync(xml, _owner.IsDataForEdit);
				} catch (Exception e) {
					error = e;
				}
			}
			// Decremented before signalling, so the woken thread sees the new count.
			Interlocked.Decrement(ref _pendingMetaItemsCounter);
			if (error != null) {
				CancelAsync(error);
			}
			// The synchronization thread may already have disposed the event after the count
			// reached zero, so a late Set can throw ObjectDisposedException, which is ignored.
			try {
				_synchronizationEvent.Set();
			} catch (ObjectDisposedException) {
			}
		}

		private void SynchronizationThread() {
			// WaitAll over a single handle is a plain wait; the loop ends only when the producer
			// has finished and no queued item remains.
			for (var synchronized = false; !synchronized; synchronized = _metaItemsProcessorComplete && _pendingMetaItemsCounter == 0) {
				WaitHandle.WaitAll(new[] {_synchronizationEvent});
			}
			_synchronizationComplete = true;
			Complete();
		}


		#endregion


		#region Complete

		private void Complete() {
			// Disposed before completion; late Set calls from workers and OnCancelled guard
			// against this.
			_synchronizationEvent.Dispose();
			CompleteLoading();
		}

		protected void CompleteLoading() {
			// Any recorded error, a user cancellation included, means the owner receives no
			// entities.
			if (_error != null) {
				return;
			}
			if (_entities != null) {
				Execute.OnUIThread(() => {
					foreach (var entity in _entities) {
						entity.UnsafeCompletePhase3(_owner.Infrastructure);
					}
				});
			}
			_owner.SetEntities(_entities);
		}


		#endregion


		#region CancelAsync

		// Отмена работы инициируется 2-мя сторонами:
		// 1. Вьюмоделью
		// 2. При возникновении исключения в одном из потоков

		public void CancelAsync() {
			CancelAsync(new OperationCanceledException(), true);
		}

		protected void CancelAsync(Exception exception) {
			CancelAsync(exception, false);
		}

		/// <summary>
		/// Only the first call records its exception; later errors and cancellations return without
		/// touching the flags.
		/// </summary>
		private void CancelAsync(Exception exception, bool cancelledByUser) {
			var cancellationPending = false;
			lock (_errorSynchronizer) {
				if (_error == null) {
					cancellationPending = true;
					_error = exception;
				}
			}
			if (!cancellationPending) {
				return;
			}
			// Stops the producer loop and makes queued workers skip loading.
			_cancellationPending = true;
			_cancelled = cancelledByUser;
			OnCancelled();
		}

		protected void OnCancelled() {
			if (_synchronizationComplete) {
				// Синхронизация полностью выполнена или выполняется вручную после окончания данных.
				// В этом случае событие синхронизации уже больше не используется и будет закрыто уже в
				// текущем потоке.
				return;
			}
			// Wakes the synchronization thread so it re-checks; the event may already be disposed,
			// so any exception is swallowed.
			try {
				_synchronizationEvent.Set();
			} catch {
			}
		}


		#endregion


		#region Helpers

		/// <summary>
		/// Copying to a collection releases the DataContext lock, held while its items are
		/// enumerated, before entities are created. &amp;&amp; binds tighter than ||, so items with
		/// map id -2 are added only when the owner includes shared items.
		/// </summary>
		private Collection<SharedEntityData> GetMetaItems() {
			var result = new Collection<SharedEntityData>();

			foreach (var item in InitialModule.Instance.DataContext.GetMapItems()) {
				if (item.MapId == _mapId || _owner.IsIncludeSharedItems && item.MapId == -2) {
					result.Add(item);
				}
			}
			return result;
		}

		/// <summary>
		/// Returns null for items without an entity class, such as a Path shape, and the producer
		/// loop skips them.
		/// </summary>
		private MapEntity CreateEntity(SharedEntityData metaItem) {
			switch (metaItem) {
				case SharedPointData pointMetaItem: {
					return new MapPointEntity(_owner.EntityCustomization, pointMetaItem);
				}
				case SharedShapeData shapeMetaItem: {
					switch (shapeMetaItem.EntityType) {
						case MapEntityType.Rectangle: {
							return new MapRectangleEntity(_owner.EntityCustomization, shapeMetaItem);
						}
						case MapEntityType.TemplatedRectangle: {
							return new MapTemplatedRectangleEntity(_owner.EntityCustomization, shapeMetaItem);
						}
						case MapEntityType.Ellipse: {
							return new MapEllipseEntity(_owner.EntityCustomization, shapeMetaItem);
						}
						case MapEntityType.Line: {
							return new MapLineEntity(_owner.EntityCustomization, shapeMetaItem);
						}
						case MapEntityType.Polyline: {
							return new MapPolylineEntity(_owner.EntityCustomization, shapeMetaItem);
						}
						case MapEntityType.Polygon: {
							return new MapPolygonEntity(_owner.EntityCustomization, shapeMetaItem);
						}
					}
					break;
				}
			}
			return null;
		}

		private void AddEntity(MapEntity entity) {
			lock (_entitiesSynchronizer) {
				_entities.Add(entity);
			}
		}


		#endregion


		#region Inner classes

		/// <summary>
		/// Pairs an entity with its source item so both travel as the single thread-pool state
		/// argument.
		/// </summary>
		private struct EntityWithMetaData {
			public readonly MapEntity Entity;
			public readonly SharedEntityData MetaItem;


			public EntityWithMetaData(MapEntity entity, SharedEntityData metaItem) {
				Entity = entity;
				MetaItem = metaItem;
			}
		}


		#endregion
	}
}
