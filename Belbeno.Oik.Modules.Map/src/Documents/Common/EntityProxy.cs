using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows.Input;
using Belbeno.Oik.Modules.Map.Interfaces;
using Belbeno.Oik.Modules.Map.Model;
using Belbeno.Oik.Utils;
using Telerik.Windows.Controls.Map;
using Tin.Core;

namespace Belbeno.Oik.Modules.Map.Documents.Common;

/// <summary>
/// Представляет сущность в плагине.
/// </summary>
internal abstract class EntityProxy : ModelBase
{
	#region Fields

	/// <summary>
	/// Список точек привязки.
	/// </summary>
	private List<AnchorPoint>? _anchorList;

	/// <summary>
	/// Список точек привязки недействителен.
	/// </summary>
	private bool _isAnchorListInvalid;

	#endregion

	#region Static methods

	/// <summary>
	/// Создание.
	/// </summary>
	internal static EntityProxy Create(IMapDesignerInternal hostServices, MapEntity entity)
	{
		// Order matters where entity types derive from one another: the MapShapeEntity case is the
		// catch-all for shapes, so more specific shape types must be listed above it. Unknown
		// entity types throw.
		EntityProxy result = entity switch
		{
			MapPointEntity point => new PointEntityProxy(hostServices, point),
			MapRectangleEntity rect => new RectangleEntityProxy(hostServices, rect),
			MapEllipseEntity ellipse => new EllipseEntityProxy(hostServices, ellipse),
			MapPolygonEntity poly => new PolygonEntityProxy(hostServices, poly),
			MapPolylineEntity polyline => new PolylineEntityProxy(hostServices, polyline),
			MapLineEntity line => new LineEntityProxy(hostServices, line),
			MapShapeEntity shape => new ShapeEntityProxy(hostServices, shape),
			_ => throw new NotImplementedException(),
		};
		// Called here rather than in the constructor so that derived overrides run after the
		// object is fully built.
		result.UpdatePresentation();
		return result;
	}

	#endregion

	#region Private and internal properties

	/// <summary>
	/// Внешние сервисы.
	/// </summary>
	protected IMapDesignerInternal HostServices { get; }

	/// <summary>
	/// Сущность.
	/// </summary>
	public MapEntity Entity { get; }

	public ICommand? RemoveCommand { get; set; }

	public ICommand? EditCommand { get; set; }

	public ICommand? AssignCoordinatesToCursorCommand { get; set; }

	public ICommand? ShowAtCenterCommand { get; set; }

	#endregion

	#region Public properties

	/// <summary>
	/// Тип.
	/// </summary>
	[Display(Name = "Тип элемента")]
	public string? TypeInfo { get; set; }

	/// <summary>
	/// Долгота.
	/// </summary>
	[Display(Name = "Долгота")]
	public virtual double Longitude => double.NaN;

	/// <summary>
	/// Широта.
	/// </summary>
	[Display(Name = "Широта")]
	public virtual double Latitude => double.NaN;

	/// <summary>
	/// Данные.
	/// </summary>
	[Display(Name = "Данные")]
	public string? DataInfo { get; set; }

	/// <summary>
	/// Сущность выбрана.
	/// </summary>
	public bool IsSelected { get; set; }

	/// <summary>
	/// Сущность в видимом прямоугольнике карты.
	/// </summary>
	public bool InVisibleRect { get; set; }

	/// <summary>
	/// Сущность видима на карте.
	/// </summary>
	public bool IsVisibleOnMap { get; set; }

	#endregion

	#region Constructor

	/// <summary>
	/// Создаёт экземпляр класса.
	/// </summary>
	protected EntityProxy(IMapDesignerInternal hostServices, MapEntity entity)
	{
		HostServices = hostServices;
		Entity = entity;
	}

	#endregion

	#region Public methods

	/// <inheritdoc/>
	public override int GetHashCode()
	{
		// Proxies hash the same as the entity they wrap.
		return Entity.GetHashCode();
	}

	#endregion

	#region Private methods

	/// <summary>
	/// Обновление представления.
	/// </summary>
	internal virtual void UpdatePresentation()
	{
		TypeInfo = Entity.GetTypeInfo();
		var info = Entity.MainTagSlot?.CaptionOrName;
		DataInfo = info;
	}

	#endregion

	#region Anchor

	/// <summary>
	/// Создание списка точек привязки. Может вернуть null, если нет настраиваемых точек привязки.
	/// </summary>
	protected virtual List<AnchorPoint>? CreateAnchors()
	{
		return null;
	}

	/// <summary>
	/// Создание списка точек привязки.
	/// </summary>
	internal List<AnchorPoint>? GetAnchors()
	{
		// Anchors are built lazily and rebuilt after InvalidateAnchorList; a null from
		// CreateAnchors is not cached and is retried on each call.
		if (_anchorList == null || _isAnchorListInvalid)
		{
			_anchorList = CreateAnchors();
			_isAnchorListInvalid = false;
		}
		return _anchorList;
	}

	/// <summary>
	/// Marks the list stale without rebuilding it; the next GetAnchors call recreates it, so
	/// previously obtained AnchorPoint objects no longer belong to the current list.
	/// </summary>
	internal void InvalidateAnchorList()
	{
		_isAnchorListInvalid = true;
	}

	internal AnchorPoint? GetAnchor(LocationRect rect)
	{
		// A stale but non-null list is used as is here, so hit testing after invalidation sees old
		// anchors until GetAnchors is called.
		var anchors = _anchorList ?? GetAnchors();
		if (anchors == null)
			return null;
		// Scans from the end so the last anchor wins where several overlap, e.g. an inserted
		// polyline vertex over its neighbour.
		for (var i = anchors.Count - 1; i >= 0; i--)
		{
			var anchor = anchors[i];
			if (rect.Contains(anchor.Location!))
			{
				return anchor;
			}
		}
		return null;
	}

	internal AnchorDragContext? CreateAnchorDragContext(AnchorPoint anchorBeingDragged, ModifierKeys modifierKeys, Location? newLocation)
	{
		// Returns null for entities without editable anchors, which callers take as "nothing to
		// drag".
		var anchors = _anchorList ?? GetAnchors();
		if (anchors == null)
			return null;

		return CreateAnchorDragContextCore(anchorBeingDragged, modifierKeys, newLocation);
	}

	/// <summary>
	/// Default drag moves the given anchor with no structural change to the shape.
	/// </summary>
	internal virtual AnchorDragContext? CreateAnchorDragContextCore(AnchorPoint anchorBeingDragged, ModifierKeys modifierKeys, Location? newLocation)
	{
		return new AnchorDragContext(anchorBeingDragged, false);
	}

	internal void DragAnchor(AnchorDragContext context, Location? newLocation)
	{
		var anchors = _anchorList ?? GetAnchors();
		if (anchors == null)
			return;

		UpdateAnchorCore(context.Anchor, newLocation);
	}

	/// <summary>
	/// Обновление данных на основе новых данных в точке привязки.
	/// </summary>
	internal void UpdateAnchor(AnchorPoint anchor, Location? newLocation)
	{
		var anchors = _anchorList ?? GetAnchors();
		if (anchors == null)
			return;

		UpdateAnchorCore(anchor, newLocation);
	}

	/// <summary>
	/// Обновление данных на основе новых данных в точке привязки.
	/// </summary>
	protected virtual void UpdateAnchorCore(AnchorPoint anchor, Location? newLocation)
	{
	}

	/// <summary>
	/// Можно ли удалить указанную точку привязки.
	/// </summary>
	public virtual bool CanDeleteAnchor(AnchorPoint anchor)
	{
		return false;
	}

	/// <summary>
	/// Удаляет указанную точку привязки.
	/// </summary>
	public virtual void DeleteAnchor(AnchorPoint anchor)
	{
	}

	#endregion
}

/// <summary>
/// Представляет точку в плагине.
/// </summary>
internal class PointEntityProxy(IMapDesignerInternal hostServices, MapPointEntity entity) : EntityProxy(hostServices, entity)
{
	/// <summary>
	/// Сущность.
	/// </summary>
	public new MapPointEntity Entity => (MapPointEntity)base.Entity;

	/// <inheritdoc/>
	public override double Longitude => Entity.Location.Longitude;

	/// <inheritdoc/>
	public override double Latitude => Entity.Location.Latitude;

	/// <inheritdoc/>
	internal override void UpdatePresentation()
	{
		base.UpdatePresentation();
		if (DataInfo != null)
			return;

		// подпись
		DataInfo = Entity.IsMovable
			? Entity.LongitudeSlot?.CaptionOrName ?? Entity.LatitudeSlot?.CaptionOrName
				?? Entity.Atoms.OfType<MapTextAtom>().FirstOrDefault()?.Text
			: Entity.Atoms.OfType<MapTextAtom>().FirstOrDefault()?.Text;
	}

	/// <inheritdoc/>
	protected override List<AnchorPoint>? CreateAnchors()
	{
		return
		[
			// единственный якорь - сама точка
			new AnchorPoint(this, 0) { Location = Entity.Location },
		];
	}

	/// <inheritdoc/>
	protected override void UpdateAnchorCore(AnchorPoint anchor, Location? newLocation)
	{
		// The entity and the anchor receive the same Location instance.
		Entity.Location = newLocation!;
		anchor.Location = newLocation;
		// Именно так, а не через модификацию Location, т।к. карта может задублировать новый Location, что приведёт
		// к тому, что якорь станет указывать на старую точку вместо новой.
		Entity.IsModified = true;
	}
}

/// <summary>
/// Представляет произвольный шейп.
/// </summary>
internal class ShapeEntityProxy(IMapDesignerInternal hostServices, MapShapeEntity entity)
	: EntityProxy(hostServices, entity)
{
	/// <summary>
	/// Сущность.
	/// </summary>
	public new MapShapeEntity Entity => (MapShapeEntity)base.Entity;

	/// <inheritdoc/>
	protected override List<AnchorPoint>? CreateAnchors()
	{
		return
		[
			new AnchorPoint(this, 0) { Location = Entity.ShapeData.Location },
		];
	}
}

/// <summary>
/// Представляет прямоугольный шейп.
/// </summary>
internal abstract class RectangleEntityProxyBase(IMapDesignerInternal hostServices, MapRectangleEntityBase entity)
	: ShapeEntityProxy(hostServices, entity)
{
	/// <summary>
	/// Сущность.
	/// </summary>
	public new MapRectangleEntityBase Entity => (MapRectangleEntityBase)base.Entity;

	/// <inheritdoc/>
	protected override List<AnchorPoint>? CreateAnchors()
	{
		var loc = Entity.Location;
		// Anchor 2 is the opposite corner: latitude decreases downwards and longitude increases
		// rightwards, e.g. top-left (50, 30) with Height 2 and Width 3 gives (48, 33).
		var location2 = new Location(loc.Latitude - Entity.Height, loc.Longitude + Entity.Width);
		return
		[
			new AnchorPoint(this, 0) { Location = Entity.Center },
			new AnchorPoint(this, 1) { Location = loc },
			new AnchorPoint(this, 2) { Location = location2 },
		];
	}

	/// <inheritdoc/>
	protected override void UpdateAnchorCore(AnchorPoint anchor, Location? newLocation)
	{
		Entity.IsModified = true;
		// Uses the anchor list, assuming it holds the three anchors built by CreateAnchors.
		var anchors = GetAnchors()!;
		var a0 = anchors[0];
		var a1 = anchors[1];
		var a2 = anchors[2];
		switch (anchor.Index)
		{
			case 0: // Центр
				Entity.SetCenter(newLocation!);
				// SetCenter moves the rectangle without resizing, so the corners are recomputed
				// from the new Location and size.
				newLocation = Entity.Location;
				a1.Location = Entity.Location;
				a2.Location = new Location(newLocation.Latitude - Entity.Height, newLocation.Longitude + Entity.Width);
				a0.Location = Entity.Center;
				break;
			case 1: // Левый верхний угол
				Entity.Location = newLocation!;
				a1.Location = newLocation;
				a2.Location = new Location(newLocation.Latitude - Entity.Height, newLocation.Longitude + Entity.Width);
				a0.Location = Entity.Center;
				break;
			case 2: // Правый нижний угол
				var newWidth = newLocation!.Longitude - Entity.Location.Longitude;
				// A drag to the left of or above the top-left corner would give a zero or negative
				// size; the drag is ignored and no anchor moves, though IsModified is already set.
				if (newWidth <= double.Epsilon || double.IsNaN(newWidth))
					break;
				var newHeight = Entity.Location.Latitude - newLocation.Latitude;
				if (newHeight <= double.Epsilon || double.IsNaN(newHeight))
					break;
				Entity.Width = newWidth;
				Entity.Height = newHeight;
				a2.Location = newLocation;
				a0.Location = Entity.Center;
				break;
		}
	}
}

/// <summary>
/// Представляет прямоугольник в плагине.
/// </summary>
internal class RectangleEntityProxy(IMapDesignerInternal hostServices, MapRectangleEntity entity)
	: RectangleEntityProxyBase(hostServices, entity)
{
	/// <summary>
	/// Сущность.
	/// </summary>
	public new MapRectangleEntity Entity => (MapRectangleEntity)base.Entity;
}

/// <summary>
/// Представляет эллипс в плагине.
/// </summary>
internal class EllipseEntityProxy(IMapDesignerInternal hostServices, MapEllipseEntity entity)
	: RectangleEntityProxyBase(hostServices, entity)
{
	/// <summary>
	/// Сущность.
	/// </summary>
	public new MapEllipseEntity Entity => (MapEllipseEntity)base.Entity;
}

/// <summary>
/// Представляет линию в плагине.
/// </summary>
internal class LineEntityProxy(IMapDesignerInternal hostServices, MapLineEntity entity)
	: ShapeEntityProxy(hostServices, entity)
{
	/// <summary>
	/// Сущность.
	/// </summary>
	public new MapLineEntity Entity => (MapLineEntity)base.Entity;

	/// <inheritdoc/>
	protected override List<AnchorPoint>? CreateAnchors()
	{
		return
		[
			// начало линии
			new AnchorPoint(this, 0) { Location = Entity.Point1 },
			// конец линии
			new AnchorPoint(this, 1) { Location = Entity.Point2 },
		];
	}

	/// <inheritdoc/>
	protected override void UpdateAnchorCore(AnchorPoint anchor, Location? newLocation)
	{
		Entity.IsModified = true;
		switch (anchor.Index)
		{
			// начало линии
			case 0:
				Entity.Point1 = newLocation!;
				anchor.Location = newLocation;
				break;
			// конец линии
			case 1:
				Entity.Point2 = newLocation!;
				anchor.Location = newLocation;
				break;
		}
	}
}

/// <summary>
/// Представляет полилинию в плагине.
/// </summary>
internal class PolylineEntityProxy(IMapDesignerInternal hostServices, MapPolylineEntity entity) : ShapeEntityProxy(hostServices, entity)
{
	/// <summary>
	/// Сущность.
	/// </summary>
	public new MapPolylineEntity Entity => (MapPolylineEntity)base.Entity;

	/// <inheritdoc/>
	protected override List<AnchorPoint> CreateAnchors()
	{
		var points = Entity.ShapeData.Points;
		var pointList = new List<AnchorPoint>();
		// A null point list yields an empty anchor list rather than null, so the entity still
		// counts as having anchors.
		if (points == null)
			return pointList;
		var index = 0;
		// Indexes follow the order of Points, so Index is the position of the vertex in the list.
		pointList.AddRange(points.Select(point => new AnchorPoint(this, index++) { Location = point }));
		return pointList;
	}

	/// <inheritdoc/>
	public override bool CanDeleteAnchor(AnchorPoint anchor)
	{
		var polyline = Entity.ShapeData.Points;
		// At least two vertices always remain after a delete.
		return polyline != null && polyline.Count > 2;
	}

	/// <inheritdoc/>
	public override void DeleteAnchor(AnchorPoint anchor)
	{
		var index = anchor.Index;
		var polyline = Entity.ShapeData.Points;
		// The anchor index may be out of range if the list has changed since the anchor was
		// created.
		if (polyline == null || index >= polyline.Count || index < 0)
			return;
		polyline.RemoveAt(index);
		InvalidateAnchorList();
		Entity.IsModified = true;
	}

	/// <inheritdoc/>
	protected override void UpdateAnchorCore(AnchorPoint anchor, Location? newLocation)
	{
		var index = anchor.Index;
		var polyline = Entity.ShapeData.Points;
		if (polyline == null || index >= polyline.Count || index < 0)
			return;
		polyline[index] = newLocation!;
		anchor.Location = newLocation;
		Entity.IsModified = true;
	}

	internal override AnchorDragContext? CreateAnchorDragContextCore(AnchorPoint anchorBeingDragged, ModifierKeys modifierKeys, Location? newLocation)
	{
		var index = anchorBeingDragged.Index;
		var polyline = Entity.ShapeData.Points;
		if (polyline == null || index >= polyline.Count || index < 0)
			return null;

		// Ctrl+Shift removes the dragged vertex with no count check and starts a drag with no
		// anchor; the true flag marks that the shape was changed.
		if (modifierKeys.HasFlag(ModifierKeys.Control) && modifierKeys.HasFlag(ModifierKeys.Shift))
		{
			polyline.RemoveAt(index);
			InvalidateAnchorList();
			Entity.IsModified = true;
			return new AnchorDragContext(null, true);
		}

		// Only a drag with no Shift, Ctrl or Alt moves the existing vertex.
		if (!modifierKeys.HasFlag(ModifierKeys.Shift) && !modifierKeys.HasFlag(ModifierKeys.Control) && !modifierKeys.HasFlag(ModifierKeys.Alt))
		{
			// ничего не нажато
			return new AnchorDragContext(anchorBeingDragged, false);
		}

		// Any other modifier combination inserts a copy at the cursor right after the dragged
		// vertex and drags the new one, e.g. dragging vertex 2 creates vertex 3.
		var newIndex = index + 1;
		polyline.Insert(newIndex, newLocation!);
		InvalidateAnchorList();
		Entity.IsModified = true;
		// GetAnchors rebuilds the list after invalidation, so newIndex addresses the freshly
		// created anchor.
		return new AnchorDragContext(GetAnchors()![newIndex], true);
	}
}

/// <summary>
/// Представляет полигон в плагине.
/// </summary>
internal class PolygonEntityProxy(IMapDesignerInternal hostServices, MapPolygonEntity entity)
	: PolylineEntityProxy(hostServices, entity)
{
	/// <summary>
	/// Сущность.
	/// </summary>
	public new MapPolygonEntity Entity => (MapPolygonEntity)base.Entity;
}
