/*
 * Internal map designer contract used by its view and editors. It covers zoom conversion and
 * clamping, the entity list and selection, pixel to geographic conversion, click, edit and delete
 * callbacks, anchor dragging, and resource, glyph and widget handling. Anchor dragging is split in
 * two: CreateAnchorDragContext builds a context from the dragged anchor, the modifier keys and a
 * location, and DragAnchor takes that context with a new location.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AppBaseNs.Resources;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Map.Documents.Common;
using Belbeno.Oik.Modules.Map.Model;
using Telerik.Windows.Controls.Map;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Map.Interfaces;

internal interface IMapDesignerInternal: IMapDesigner
{
    int MinZoomLevel { get; }
    int MaxZoomLevel { get; }

    int CoerceItemZoom(int value);

    ZoomRange ToItemZoomRange(int zoomMin, int zoomMax);

    /// <summary>
    /// Overloads take double or int zoom values; ToItemZoom also takes a default value for the
    /// conversion.
    /// </summary>
    int ToItemZoomMin(double value); 
    int ToItemZoomMax(double value); 
    int ToItemZoom(double value, int defaultValue);

    int ToItemZoomMin(int value); 
    int ToItemZoomMax(int value); 
    int ToItemZoom(int value, int defaultValue);

    MapEntity.ICustomization EntityCustomization { get; }
    BindableCollection<EntityProxy> UiEntities { get; }
    
    EntityProxy? SelectedEntityProxy { get; set; }

    /// <summary>
    /// Awaitable, and the callback is optional with a default of null.
    /// </summary>
    Task EnsureDataForTmTagAsync(TmTag tmTag, System.Action callback = null);

    // Положение начала координат карты
    Location? InitialCenter { get; set; }

    /// <summary>
    /// ServicePoint is read-only here and is changed only through SetServicePoint with a geographic
    /// location.
    /// </summary>
    ServicePoint ServicePoint { get; }
    void SetServicePoint(Location location);

    /// <summary>
    /// Convert between screen pixels and geographic coordinates; the size variant turns a pixel
    /// width and height into a geographic size.
    /// </summary>
    Location PixelToGeographic(Point pixelPoint);
    Size PixelToGeographicSize(double widthInPixels, double heightInPixels);
    Point GeographicToPixel(Location location);    
    /// <summary>
    /// The same click callbacks as IMapDocument, plus edit and delete entry points for entities and
    /// atoms.
    /// </summary>
    void SetClickCandidate(MapEntity entity);
    void OnMapClick(Location location);
    void OnEntityDoubleClick(MapEntity entity);
    void EditEntity(MapEntity entity);
    void EditAtom(MapAtom atom);
    void DeleteEntity(MapEntity entity);
    
    /// <summary>
    /// Nullable, because a pixel point may hit no anchor.
    /// </summary>
    AnchorPoint? GetAnchor(Point pixelPoint);
    AnchorDragContext CreateAnchorDragContext(AnchorPoint anchorBeingDragged, ModifierKeys modifierKeys, Location newLocation);
    void DragAnchor(AnchorDragContext context, Location newLocation);
    void UpdateAnchor(AnchorPoint anchor, Location newLocation);
    /// <summary>
    /// CanDeleteAnchor is a separate check that callers can run before DeleteAnchor.
    /// </summary>
    bool CanDeleteAnchor(AnchorPoint anchor);
    void DeleteAnchor(AnchorPoint anchor);
    IEnumerable<ResourceDescriptorEx> GetResourceDescriptorCollection(Type resourceType, MapResourcePurpose purpose);
    IEnumerable<char> GetGlyphCollection(); 
    /// <summary>
    /// Widgets arrive as XML strings and either create a new entity at a location or are added to
    /// an existing point entity.
    /// </summary>
    Task AddEntityWithWidgetAsync(Location location, string widgetAsXmlString);
    Task AddWidgetToEntityAsync(MapPointEntity entity, string widgetAsXmlString); 
}
