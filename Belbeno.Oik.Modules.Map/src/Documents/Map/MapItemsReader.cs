/*
 * Loads all map entities for one map id in the background and hands them to the owner once
 * everything is ready. One thread walks the meta items, queues each entity's XML load on the
 * thread pool and batches geometry text for the geospatial reader, then blocks until the shapes
 * are attached. A second thread wakes on every signal and finishes only when the walk is done and
 * no XML loads remain. Finishing disposes both events, applies fills to shape atoms on the UI
 * thread and passes the list to the owner. That last step is skipped if an error or cancellation
 * was recorded first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using AppBaseNs.Threads;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Map.DataServices;
using Belbeno.Oik.Modules.Map.Interfaces;
using Telerik.Windows.Controls.Map;

namespace Belbeno.Oik.Modules.Map.Documents.Map
{
    /// <summary>
    /// Чтение элементов карты и их кеширование, а также добавление в список объекта-владельца.
    /// </summary>
    internal class MapItemsReader
    {
        #region Поля

        private readonly IMapItemsReaderContext _owner;
        private readonly int _mapId;

        /// <summary>
        /// Writes are guarded by _entitiesSynchronizer; the list order matches the EntityIx indexes
        /// given to geometry items.
        /// </summary>
        private readonly List<MapEntity> _entities = new List<MapEntity>();
        private readonly object _entitiesSynchronizer = new object();
        /// <summary>
        /// Holds only the first error or cancellation; if it is set, CompleteLoading skips handing
        /// entities to the owner.
        /// </summary>
        private Exception _error;
        private readonly object _errorSynchronizer = new object();
        private bool _cancellationPending;
        private bool _cancelled;
        /// <summary>
        /// Zero together with _metaItemsProcessorComplete means every queued XML load has ended.
        /// </summary>
        private int _pendingMetaItemsCounter;
        private bool _metaItemsProcessorComplete;
        private bool _synchronizationComplete;
        private readonly AutoResetEvent _geometryEvent = new AutoResetEvent(false);
        private readonly AutoResetEvent _synchronizationEvent = new AutoResetEvent(false);
        private readonly AsyncSqlGeospatialDataReader _geometryReader = new AsyncSqlGeospatialDataReader();

        #endregion

        #region Конструкторы

        public MapItemsReader(IMapItemsReaderContext owner)
        {
            _owner = owner;
            _mapId = owner.MapId;
        }

        #endregion

        #region Методы

        public void ReadAsync()
        {
            ThreadsHelper.StartBackgroundThread(MetaItemsProcessorThread);
            ThreadsHelper.StartBackgroundThread(SynchronizationThread);
        }

        private void MetaItemsProcessorThread()
        {
            // Counts every created entity, not only geometry ones, so it equals the entity's index
            // in _entities. For example, a point entity followed by a geometry entity gives the
            // geometry EntityIx 1.
            var geometryIndex = 0;
            var geoItems = new List<GeometryTransferItem>();
            foreach (var mapItem1 in GetMetaItems())
            {
                if (_cancellationPending)
                    break;

                var entity = CreateEntity(mapItem1);
                if (entity == null)
                    continue;

                AddEntity(entity);
                // Raised before queueing, so the matching decrement in ProceedItemThread can never
                // run first and push the counter below zero.
                Interlocked.Increment(ref _pendingMetaItemsCounter);
                ThreadPool.QueueUserWorkItem(ProceedItemThread, entity);
                if (entity is MapGeometryEntity geo)
                    geoItems.Add(new GeometryTransferItem
                        {EntityIx = geometryIndex, GeoText = geo.SharedData.GeometryText});
                geometryIndex++;
            }

            // Пауза, ждем завершения предыдущей загрузки
            if (geoItems.Count > 0 && !_cancellationPending)
            {
                // The geometry read starts on the reader's dispatcher. _geometryEvent is set by
                // the completion handler, by ReadAsync returning -1 or by an exception, and only
                // then does this thread continue.
                _geometryReader.Dispatcher.BeginInvoke(new Action<IEnumerable>(GeometryThread), geoItems);
                WaitHandle.WaitAll(new WaitHandle[] {_geometryEvent});
            }

            // Marks the walk done and wakes the synchronisation thread so it re-checks the
            // completion condition.
            _metaItemsProcessorComplete = true;
            _synchronizationEvent.Set();
        }

        private void GeometryThread(IEnumerable geometryItems)
        {
            try
            {
                _geometryReader.Source = geometryItems;
                _geometryReader.GeospatialPropertyName = GeometryTransferItem.GeoTextFieldName();
                _geometryReader.PreviewReadShapeDataCompleted += GeometryReader_PreviewReadShapeDataCompleted;
                if (_geometryReader.ReadAsync() == -1) _geometryEvent.Set();
            }
            catch (Exception)
            {
                _geometryEvent.Set();
                throw;
            }
        }

        private void SynchronizationThread()
        {
            var complete = false;
            while (!complete)
            {
                // Each Set, whether from an item, the walk or a cancellation, wakes this loop once
                // to re-test the condition; the auto-reset event rearms itself.
                WaitHandle.WaitAll(new WaitHandle[] {_synchronizationEvent});
                complete = _metaItemsProcessorComplete && _pendingMetaItemsCounter == 0;
            }

            _synchronizationComplete = true;
            Complete();
        }

        private void Complete()
        {
            // After disposal, Set calls from pool threads throw ObjectDisposedException, which
            // ProceedItemThread catches.
            _geometryEvent.Dispose();
            _synchronizationEvent.Dispose();
            CompleteLoading();
        }

        protected void CompleteLoading()
        {
            // A recorded error or cancellation ends loading without SetEntities, so the owner
            // receives nothing.
            if (_error != null) return;

            // Определим все элементы-подложки
            if (_entities != null)
            {
                List<MapGeometryEntity> geometryEntities = null;
                foreach (var entity in _entities)
                    if (entity is MapGeometryEntity geometryEntity)
                        AddToList(ref geometryEntities, geometryEntity);

                // Оформить подложки ================
                if (geometryEntities != null)
                    Execute.OnUIThread(() =>
                    {
                        foreach (var entity in geometryEntities)
                        {
                            var shapeFill = _owner.Infrastructure.TryGetResource(entity.ShapeFill) as MapShapeFill;
                            var hShapeFill = _owner.Infrastructure.TryGetResource(entity.HighlightShapeFill) as MapShapeFill;
                            foreach (var atom in entity.Atoms)
                                if (atom is MapShapeAtom shapeAtom)
                                {
                                    shapeAtom.ShapeData.ShapeFill = shapeFill;
                                    shapeAtom.ShapeData.HighlightFill = hShapeFill;
                                }
                        }
                    });
            }

            _owner.SetEntities(_entities);
        }

        private void AddToList(ref List<MapGeometryEntity> list, MapGeometryEntity item)
        {
            if (item == null) return;
            if (list == null)
                list = new List<MapGeometryEntity>();
            list.Add(item);
        }

        private void AddToList(ref List<MapShapeAtom> list, MapShapeAtom item)
        {
            if (item == null) return;
            if (list == null)
                list = new List<MapShapeAtom>();
            list.Add(item);
        }

        public void CancelAsync()
        {
            CancelAsync(new OperationCanceledException(), true);
        }

        protected void CancelAsync(Exception exception)
        {
            CancelAsync(exception, false);
        }

        /// <summary>
        /// Only the first call records its exception and goes on; later calls return at once. A
        /// user cancel stores an OperationCanceledException, so it also prevents SetEntities.
        /// </summary>
        private void CancelAsync(Exception exception, bool cancelledByUser)
        {
            var errExistance = false;
            lock (_errorSynchronizer)
            {
                if (_error == null)
                {
                    errExistance = true;
                    _error = exception;
                }
            }

            if (!errExistance) return;
            _cancellationPending = true;
            _cancelled = cancelledByUser;
            OnCancelled();
        }

        protected void OnCancelled()
        {
            // Wakes the synchronisation thread unless it has finished; any exception from an
            // already disposed event is swallowed.
            if (_synchronizationComplete) return;
            try
            {
                _synchronizationEvent.Set();
            }
            catch
            {
                // ignored
            }
        }

        private Collection<SharedEntityData> GetMetaItems()
        {
            var result = new Collection<SharedEntityData>();
            // Items with MapId -1 are included for every map, alongside those matching this map's
            // id.
            foreach (var mapItem2 in InitialModule.Instance.DataContext.GetMapItems())
                if (mapItem2.MapId == _mapId || mapItem2.MapId == -1)
                    result.Add(mapItem2);

            return result;
        }

        private MapEntity CreateEntity(SharedEntityData metaItem)
        {
            switch (metaItem)
            {
                case SharedPointData pointData:
                    return new MapPointEntity(pointData);

                case SharedGeometryData geometryData:
                    return new MapGeometryEntity(geometryData);

                default:
                    // Other data kinds yield null, and the walk skips them without advancing the
                    // geometry index.
                    return null;
            }
        }

        private void AddEntity(MapEntity entity)
        {
            lock (_entitiesSynchronizer)
            {
                _entities.Add(entity);
            }
        }

        private void ProceedItemThread(object state)
        {
            Exception e = null;
            // When cancellation is pending the XML load is skipped, but the counter is still
            // decremented and the event set, so the synchronisation thread can finish.
            if (!_cancellationPending)
            {
                try
                {
                    var entity = (MapEntity) state;
                    var metaXml = entity.SharedData.DataXml;
                    entity.LoadFromXmlStringAsync(metaXml);
                }
                catch (Exception ex)
                {
                    e = ex;
                }
            }

            Interlocked.Decrement(ref _pendingMetaItemsCounter);
            // A load failure cancels the whole read; the exception is recorded if it is the first.
            if (e != null) CancelAsync(e);

            try
            {
                _synchronizationEvent.Set();
            }
            catch (ObjectDisposedException)
            {
                // Synchronization already completed and released the event.
            }
        }

        private void GeometryReader_PreviewReadShapeDataCompleted(object sender, PreviewReadShapeDataCompletedEventArgs e)
        {
            // Переносим данные из наших полей в MapGeometryEntity
            try
            {
                // On a read error no atoms are added, but the finally block still releases the
                // waiting walk thread.
                if (e.Error == null)
                    foreach (var provider in e.Items)
                    {
                        // Returning here still runs the finally block.
                        if (_cancellationPending)
                            return;

                        if (!(provider is MapShapeData shapeData)) continue;
                        // EntityIx maps the shape back to its entity in _entities. The atom is
                        // stored under AtomRef so MapItemPropertyAccessor can find it from the
                        // shape data.
                        var entityIndex = (int) provider.ExtendedData.GetValue(GeometryTransferItem.EntityIxFieldName());
                        var mapEntity = (MapGeometryEntity) _entities[entityIndex];
                        var atom = new MapShapeAtom(mapEntity) {ShapeData = shapeData};
                        shapeData.ExtendedData.SetValue(GeometryTransferItem.AtomRefFieldName(), atom);
                        mapEntity.Atoms.Add(atom);
                    }
            }
            finally
            {
                _geometryEvent.Set();
            }
        }

        #endregion
    }

    /// <summary>
    /// Row type handed to the geospatial reader. The static name methods return the property names
    /// used as ExtendedData keys and as the geospatial property name, so renaming a property
    /// changes those keys.
    /// </summary>
    public class GeometryTransferItem
    {
        public static string EntityIxFieldName() => nameof(EntityIx);

        public static string AtomRefFieldName() => nameof(AtomRef);

        public static string GeoTextFieldName() => nameof(GeoText);

        public int EntityIx { get; set; }

        public object AtomRef { get; set; }

        public string GeoText { get; set; }
    }
}
