/*
 * Reads map configuration from the database and caches two kinds of it. The map items are loaded
 * lazily on the first enumeration of GetMapItems and kept until ResetMapItems or ClearAll. The map
 * sources are loaded into a dictionary keyed by id on the first TryGetMapSource call and kept
 * until ResetGeneralData. Each row reader turns NULL columns into sentinel values (NaN, -1, 0 or
 * fixed zoom defaults) instead of failing. Item rows go through CreateMapItem, which picks a point
 * or shape class by entity type and drops other types. Map settings can be read synchronously, on
 * a thread-pool thread or with async ADO.NET calls, and GetOrInitializeMapAsync adds fallbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using Npgsql;
using Telerik.Windows.Controls.Map;

namespace Belbeno.Oik.Modules.Map.DataServices {
	// Инкапсулирует доступ к реляционной БД.
	public class DataContext {
		/// <summary>
		/// Source of the database service and of every connection the queries open.
		/// </summary>
		private readonly IInfrastructure _infr;
		/// <summary>
		/// Cached map items, guarded by _mapItemsSynchronizer; null means not loaded yet or reset,
		/// and the next GetMapItems enumeration queries the table again.
		/// </summary>
		private List<SharedEntityData> _mapItems;
		/// <summary>
		/// Map sources keyed by SourceId, filled by EnsureGeneralData and guarded by
		/// _generalSynchronizer together with _generalGot.
		/// </summary>
		private readonly Dictionary<int, MapSourceDto> _mapSources = new Dictionary<int, MapSourceDto>();
		/// <summary>
		/// True once _mapSources reflects the oik_mapsource table; ResetGeneralData clears it to
		/// force a reload.
		/// </summary>
		private bool _generalGot;

		/// <summary>
		/// Held for a whole enumeration in GetMapItems, so replacing the list waits until a running
		/// enumeration ends or its enumerator is disposed.
		/// </summary>
		private readonly object _mapItemsSynchronizer = new object();
		private readonly object _generalSynchronizer = new object();


		#region Construction and destruction

		public DataContext(IInfrastructure infr) {
			_infr = infr;
		}


		#endregion


		#region Public methods

		/// <summary>
		/// Drops both caches; the next GetMapItems or TryGetMapSource call reads the database
		/// again.
		/// </summary>
		public void ClearAll() {
			ResetMapItems();
			ResetGeneralData();
		}

		public void ResetMapItems() {
			SetMapItems(null);
		}

		/// <summary>
		/// An iterator, so nothing runs until enumeration starts. The query runs before the lock is
		/// taken; if a reset lands between loading and locking, the second null check yields an
		/// empty sequence.
		/// </summary>
		public IEnumerable<SharedEntityData> GetMapItems() {
			if (_mapItems == null) {
				LoadMapItems();
			}
			lock (_mapItemsSynchronizer) {
				if (_mapItems == null) {
					yield break;
				}
				foreach (var item in _mapItems) {
					yield return item;
				}
			}
		}

		private void LoadMapItems() {
			// A list is stored even when there are no rows, so an empty table is not queried again
			// on every enumeration.
			var items = QueryMapItems() ?? new List<SharedEntityData>();
			SetMapItems(items);
		}

		private void SetMapItems(List<SharedEntityData> items) {
			lock (_mapItemsSynchronizer) {
				_mapItems = items;
			}
		}

		/// <summary>
		/// Flag and dictionary are cleared under one lock, so TryGetMapSource never sees a cleared
		/// flag with stale entries or the reverse.
		/// </summary>
		public void ResetGeneralData() {
			lock (_generalSynchronizer) {
				_generalGot = false;
				_mapSources.Clear();
			}
		}

		/// <summary>
		/// Returns null for an unknown id; the first call after a reset runs the source query while
		/// holding the lock, so concurrent callers wait for it.
		/// </summary>
		public MapSourceDto TryGetMapSource(int sourceId) {
			lock (_generalSynchronizer) {
				EnsureGeneralData();
				return _mapSources.TryGetValue(sourceId, out var item) ? item : null;
			}
		}

		/// <summary>
		/// Must be called with _generalSynchronizer held, as TryGetMapSource does.
		/// </summary>
		private void EnsureGeneralData() {
			if (_generalGot) {
				return;
			}
			// Cleared first because an earlier attempt may have added some rows before failing;
			// _generalGot stays false until the loop ends, so a failed load is retried on the next
			// call.
			_mapSources.Clear();
			// Dictionary.Add needs distinct SourceId values, and every row whose sourceid is NULL
			// maps to -1.
			QuerySources()?.ForEach(sou => _mapSources.Add(sou.SourceId, sou));
			_generalGot = true;
		}


		#endregion


		#region Helpers

		private List<SharedEntityData> QueryMapItems() {
			// Rows whose entity type has no shared data class come back null from CreateMapItem
			// and are filtered out here.
			return QueryMapItemsCore().Select(CreateMapItem).Where(item => item != null).ToList();
		}

		/// <summary>
		/// Point rows get SharedPointData, the listed shape types share SharedShapeData, which
		/// keeps the type; any other value leaves item null and skips ApplyData.
		/// </summary>
		private SharedEntityData CreateMapItem(MapEntityDto dto) {
			SharedEntityData item = null;
			switch (dto.EntityType) {
				case MapEntityType.Point: {
					item = new SharedPointData();
					break;
				}
				case MapEntityType.Rectangle:
				case MapEntityType.Ellipse:
				case MapEntityType.Line:
				case MapEntityType.Polyline:
				case MapEntityType.Polygon:
				case MapEntityType.Path:
				case MapEntityType.TemplatedRectangle: {
					item = new SharedShapeData(dto.EntityType);
					break;
				}
			}
			item?.ApplyData(dto);
			return item;
		}

		private List<MapEntityDto> QueryMapItemsCore() {
			// The read validation runs before any connection is opened.
			_infr.DbService.ValidateAndThrow(DbValidationAction.Read);
			var result = new List<MapEntityDto>();
			using (var connection = _infr.CreateOikSqlConnection()) {
				connection.Open();
				using (var command = connection.CreateCommand()) {
					// The column order here fixes the ordinals read below, e.g. mapid is ordinal
					// 9.
					command.CommandText = "SELECT id, entitytype, xml1, xml2, latitude, longitude, zoommin, zoommax, zindex, mapid, title, extracontent FROM oik_map_item";
					using (var reader = command.ExecuteReader()!) {
						while (reader.Read()) {
						    // ReSharper disable once UseObjectOrCollectionInitializer
							var dto = new MapEntityDto();
							dto.Id = reader.GetGuid(0);
							// The cast has no range check, so a number outside the named values
							// still becomes an enum value and is later dropped by CreateMapItem.
							dto.EntityType = (MapEntityType) reader.GetInt32(1);
							// Only Stage2Xml is carried on into SharedEntityData.DataXml.
							dto.Stage1Xml = reader.IsDBNull(2) ? null : reader.GetString(2);
							dto.Stage2Xml = reader.IsDBNull(3) ? null : reader.GetString(3);
							// NaN marks a missing coordinate or zoom limit; ApplyData tests for it
							// and falls back to empty values.
							dto.Latitude = reader.IsDBNull(4) ? double.NaN : reader.GetDouble(4);
							dto.Longitude = reader.IsDBNull(5) ? double.NaN : reader.GetDouble(5);
							dto.ZoomMin = reader.IsDBNull(6) ? double.NaN : reader.GetDouble(6);
							dto.ZoomMax = reader.IsDBNull(7) ? double.NaN : reader.GetDouble(7);
							dto.ZIndex = reader.IsDBNull(8) ? -1 : reader.GetInt32(8);
							// A NULL map id becomes -1; the items reader matches map ids exactly
							// and only loads positive ones, so such rows appear on no map.
							dto.MapId = reader.IsDBNull(9) ? -1 : reader.GetInt32(9);
							dto.Title = reader.IsDBNull(10) ? null : reader.GetString(10);
							dto.ExtraContent = reader.IsDBNull(11) ? null : reader.GetString(11);
							result.Add(dto);
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Exceptions from QueryMaps surface only when the returned task is awaited.
		/// </summary>
		public Task<List<MapDto>> QueryMapsAsync() {
			// Запускаем задачу в отдельном потоке, поток берется из Thread Pool.
			return Task.Run(() => QueryMaps());
		}

		/// <summary>
		/// Это нельзя вызывать из потока Telerik.
		/// </summary>
		public List<MapDto> QueryMaps() {
			_infr.DbService.ValidateAndThrow(DbValidationAction.Read);
			var result = new List<MapDto>();
			using (var connection = _infr.CreateOikSqlConnection()) {
				connection.Open();
				using (var command = connection.CreateCommand()) {
					command.CommandText = "SELECT mapid, centerlatitude, centerlongitude, zoom, zoommin, zoommax, sourceid FROM oik_map";
					using (var reader = command.ExecuteReader()) {
						while (reader.Read()) {
						    // ReSharper disable once UseObjectOrCollectionInitializer
							var dto = new MapDto();
							// A NULL mapid becomes -1; NULL zoom settings fall back to 12, 9 and
							// 18, and a NULL source to 0.
							dto.MapId = reader.IsDBNull(0) ? -1 : reader.GetInt32(0);
							dto.CenterLatitude = reader.IsDBNull(1) ? double.NaN : reader.GetDouble(1);
							dto.CenterLongitude = reader.IsDBNull(2) ? double.NaN : reader.GetDouble(2);
							dto.Zoom = reader.IsDBNull(3) ? 12 : reader.GetInt32(3);
							dto.ZoomMin = reader.IsDBNull(4) ? 9 : reader.GetInt32(4);
							dto.ZoomMax = reader.IsDBNull(5) ? 18 : reader.GetInt32(5);
							dto.SourceId = reader.IsDBNull(6) ? 0 : reader.GetInt32(6);
							result.Add(dto);
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Метод для вызова в потоке Telerik. Асинхронный метод.
		/// </summary>
		public Task<MapDto> QueryMapAsync1(int mapId) {
			// Запускаем задачу в отдельном потоке, поток берется из Thread Pool.
			return Task.Run(() => QueryMap(mapId));
		}

		/// <summary>
		/// Это нельзя вызывать из потока Telerik.
		/// </summary>
		public MapDto QueryMap(int mapId) {
			// Unlike QueryMaps, mapid is not selected, so the returned MapId stays 0 unless the
			// caller sets it.
			_infr.DbService.ValidateAndThrow(DbValidationAction.Read);
			using (var connection = _infr.CreateOikSqlConnection()) {
				connection.Open();
				using (var command = connection.CreateCommand()) {
					command.CommandText = "SELECT centerlatitude, centerlongitude, zoom, zoommin, zoommax, sourceid FROM oik_map WHERE mapid=@mapId";
					// The id travels as a parameter, not as part of the SQL text.
					command.Parameters.AddWithValue("mapId", mapId);
					using (var reader = command.ExecuteReader()) {
						// A missing map gives null rather than an exception.
						if (!reader.Read()) {
							return null;
						}
						var dto = new MapDto();
						dto.CenterLatitude = reader.IsDBNull(0) ? double.NaN : reader.GetDouble(0);
						dto.CenterLongitude = reader.IsDBNull(1) ? double.NaN : reader.GetDouble(1);
						dto.Zoom = reader.IsDBNull(2) ? 12 : reader.GetInt32(2);
						dto.ZoomMin = reader.IsDBNull(3) ? 9 : reader.GetInt32(3);
						dto.ZoomMax = reader.IsDBNull(4) ? 18 : reader.GetInt32(4);
						dto.SourceId = reader.IsDBNull(5) ? 0 : reader.GetInt32(5);
						return dto;
					}
				}
			}
		}

		/// <summary>
		/// The result is never null: the requested map, else the row with mapid -1, else built-in
		/// settings (source 1, zoom 11 within 9..18, a fixed centre). For example, asking for map 7
		/// when only map -1 exists returns map -1's settings labelled 7.
		/// </summary>
		public async Task<MapDto> GetOrInitializeMapAsync(int mapId) {
			var mapDto = await QueryMapAsync2(mapId);
			if (mapDto == null) {
				// нет запрошенной карты, пробуем взять карту по умолчанию.
				var defaultMapDto = await QueryMapAsync2(-1);
				if (defaultMapDto == null) {
				    // ReSharper disable once UseObjectOrCollectionInitializer
					defaultMapDto = new MapDto();
					defaultMapDto.SourceId = 1;
					defaultMapDto.ZoomMin = 9;
					defaultMapDto.ZoomMax = 18;
					defaultMapDto.Zoom = 11;
					defaultMapDto.CenterLatitude = 56.8;
					defaultMapDto.CenterLongitude = 60.55;
				}
				mapDto = defaultMapDto;
			}
			// Needed because QueryMapAsync2 never reads mapid, so every candidate here would
			// otherwise carry 0.
			mapDto.MapId = mapId;
			return mapDto;
		}

		/// <summary>
		/// Same query as QueryMap, but opening, executing and reading are awaited, so no thread
		/// waits on the database.
		/// </summary>
		public async Task<MapDto> QueryMapAsync2(int mapId)
		{
			_infr.DbService.ValidateAndThrow(DbValidationAction.Read);
			using var connection = _infr.CreateOikSqlConnection();
			await connection.OpenAsync();
			using var command = connection.CreateCommand();
			command.CommandText = "SELECT centerlatitude, centerlongitude, zoom, zoommin, zoommax, sourceid FROM oik_map WHERE mapid=@mapId";
			command.Parameters.AddWithValue("mapId", mapId);
			// With SequentialAccess, columns must be read in increasing ordinal order, as the
			// lines below do; a lower ordinal cannot be read after a higher one.
			using var reader = await command.ExecuteReaderAsync(System.Data.CommandBehavior.SequentialAccess);

			if (!await reader.ReadAsync())
				return null;

			var dto = new MapDto();
			dto.CenterLatitude = reader.IsDBNull(0) ? double.NaN : reader.GetDouble(0);
			dto.CenterLongitude = reader.IsDBNull(1) ? double.NaN : reader.GetDouble(1);
			dto.Zoom = reader.IsDBNull(2) ? 12 : reader.GetInt32(2);
			dto.ZoomMin = reader.IsDBNull(3) ? 9 : reader.GetInt32(3);
			dto.ZoomMax = reader.IsDBNull(4) ? 18 : reader.GetInt32(4);
			dto.SourceId = reader.IsDBNull(5) ? 0 : reader.GetInt32(5);
			return dto;
		}

		/// <summary>
		/// Reads every source row; a NULL sourceid becomes -1 and a NULL tile_urlformat stays null.
		/// </summary>
		public List<MapSourceDto> QuerySources() {
			_infr.DbService.ValidateAndThrow(DbValidationAction.Read);
			var result = new List<MapSourceDto>();
			using (var connection = _infr.CreateOikSqlConnection()) {
				connection.Open();
				using (var command = connection.CreateCommand()) {
					command.CommandText = "SELECT sourceid, tile_urlformat FROM oik_mapsource";
					using (var reader = command.ExecuteReader()) {
						while (reader.Read()) {
						    // ReSharper disable once UseObjectOrCollectionInitializer
							var dto = new MapSourceDto();
							dto.SourceId = reader.IsDBNull(0) ? -1 : reader.GetInt32(0);
							dto.TileUrlFormat = reader.IsDBNull(1) ? null : reader.GetString(1);
							result.Add(dto);
						}
					}
				}
			}
			return result;
		}

		#endregion
	}

	/// <summary>
	/// One oik_mapsource row, cached by SourceId in DataContext.
	/// </summary>
	public class MapSourceDto {
		public int SourceId { get; set; }
		public string TileUrlFormat { get; set; }
	}

	/// <summary>
	/// Map settings; the readers substitute NaN centre coordinates, zoom 12, 9 and 18, and source 0
	/// for NULL columns.
	/// </summary>
	public class MapDto {
		public int MapId { get; set; }
		public int SourceId { get; set; }
		public double CenterLatitude { get; set; }
		public double CenterLongitude { get; set; }
		public int Zoom { get; set; }
		public int ZoomMin { get; set; }
		public int ZoomMax { get; set; }
	}

	/// <summary>
	/// Raw oik_map_item row, where NaN and -1 mark missing numbers and null marks missing text.
	/// </summary>
	public class MapEntityDto {
		public Guid Id { get; set; }
		public int MapId { get; set; }
		public MapEntityType EntityType { get; set; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public string Stage1Xml { get; set; }
		public string Stage2Xml { get; set; }
		public double ZoomMin { get; set; }
		public double ZoomMax { get; set; }
		public int ZIndex { get; set; }
		public string Title { get; set; }
		public string ExtraContent { get; set; }
	}

	/// <summary>
	/// Common form of a loaded map item; ApplyData copies the shared columns from a row.
	/// </summary>
	public abstract class SharedEntityData {
		public Guid Id { get; set; }
		public int MapId { get; set; }
		public ZoomRange ZoomRange { get; set; }
		public int ZIndex { get; set; }
		public string Title { get; set; }
		public string ExtraContent { get; set; }
		public string DataXml { get; set; }

		public virtual void ApplyData(MapEntityDto dto) {
			Id = dto.Id;
			MapId = dto.MapId;
			Title = dto.Title;
			ExtraContent = dto.ExtraContent;
			// A range is built only when both limits are present; one missing bound gives
			// ZoomRange.Empty.
			ZoomRange = !double.IsNaN(dto.ZoomMin) && !double.IsNaN(dto.ZoomMax) ? new ZoomRange(dto.ZoomMin, dto.ZoomMax) : ZoomRange.Empty;
			ZIndex = dto.ZIndex;
			DataXml = dto.Stage2Xml;
		}
	}

	/// <summary>
	/// Location starts as Location.Empty and keeps that value unless both coordinates are present.
	/// </summary>
	public class SharedPointData : SharedEntityData {
		public Location Location { get; set; }

		public SharedPointData() {
			Location = Location.Empty;
		}

		public override void ApplyData(MapEntityDto dto) {
			base.ApplyData(dto);
			Location = !double.IsNaN(dto.Latitude) && !double.IsNaN(dto.Longitude) ? new Location(dto.Latitude, dto.Longitude) : Location.Empty;
		}
	}

	/// <summary>
	/// Covers every non-point type; the type fixed at construction lets the reader choose the
	/// matching entity class.
	/// </summary>
	public class SharedShapeData : SharedEntityData {
		public MapEntityType EntityType { get; }

		public SharedShapeData(MapEntityType entityType) {
			EntityType = entityType;
		}
	}
}
