// Stand-in for Telerik UI for WPF, RadMap (Telerik.Windows.Controls.Map): a map control that draws
// the tiles of its TiledProvider in Web Mercator, and VisualizationLayers that place their items
// (shape data drawn as WPF paths, other items through ItemTemplate at their Location) over it.
// Dragging pans, the wheel zooms; MapMouseClick reports the clicked Location.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace Telerik.Windows.Controls
{
    /// <summary>The point of an item's visual that sits on its Location (fractions of its size by default).</summary>
    public class HotSpot
    {
        public double X { get; set; } = 0.5;
        public double Y { get; set; } = 0.5;
        public string ElementName { get; set; }

        internal Point Offset(Size size) => new(X * size.Width, Y * size.Height);
    }

}

namespace Telerik.Windows.Controls.Map
{
    /// <summary>A geographic point (degrees), compared by value. Empty is the location that was never set.</summary>
    [TypeConverter(typeof(LocationConverter))]
    public sealed class Location : IEquatable<Location>
    {
        /// <summary>
        /// Location is a mutable class here, so two variables can hold one instance and a change
        /// made through one shows through the other, while the library's Location is a struct that
        /// is copied on each assignment. Equality is by value and also compares whether the
        /// location was ever set, which is why Empty gives a fresh instance and RadMap.Center
        /// copies on both get and set.
        /// </summary>
        bool _set;

        public Location() { }

        public Location(double latitude, double longitude)
        {
            _latitude = latitude;
            _longitude = longitude;
            _set = true;
        }

        internal Location Copy() => IsEmpty ? new Location() : new Location(_latitude, _longitude);

        public double Latitude { get => _latitude; set { _latitude = value; _set = true; } }
        public double Longitude { get => _longitude; set { _longitude = value; _set = true; } }
        public bool IsEmpty => !_set;

        double _latitude, _longitude;

        /// <summary>A new empty location (a fresh one each time, since locations can be changed).</summary>
        public static Location Empty => new();

        /// <summary>The location under a point of the map's view (pixels from its top left).</summary>
        public static Location GetCoordinates(RadMap map, Point point) => map.ViewPointToLocation(point);

        /// <summary>The view point (pixels from the map's top left) of this location.</summary>
        public Point GetPoint(RadMap map) => map.LocationToViewPoint(this);

        /// <summary>"latitude,longitude" in invariant culture.</summary>
        public static Location Parse(string source) => Parse(source, CultureInfo.InvariantCulture);

        /// <summary>"latitude,longitude" with numbers in the given culture.</summary>
        public static Location Parse(string source, IFormatProvider provider)
        {
            var parts = source.Split(new[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2) throw new FormatException($"'{source}' is not a location.");
            return new Location(double.Parse(parts[0], provider), double.Parse(parts[1], provider));
        }

        public bool Equals(Location other) => other is not null && _set == other._set && Latitude.Equals(other.Latitude) && Longitude.Equals(other.Longitude);
        public override bool Equals(object obj) => obj is Location l && Equals(l);
        public override int GetHashCode() => HashCode.Combine(_set, Latitude, Longitude);
        public static bool operator ==(Location a, Location b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(Location a, Location b) => !(a == b);

        public override string ToString() => ToString(CultureInfo.InvariantCulture);
        public string ToString(IFormatProvider provider) => IsEmpty ? "" : string.Format(provider, "{0},{1}", Latitude, Longitude);

        /// <summary>Reversed gives "longitude,latitude".</summary>
        public string ToString(IFormatProvider provider, bool reversed) => !reversed ? ToString(provider) : IsEmpty ? "" : string.Format(provider, "{0},{1}", Longitude, Latitude);
    }

    public class LocationConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) => Location.Parse((string)value);
    }

    [TypeConverter(typeof(LocationCollectionConverter))]
    public class LocationCollection : ObservableCollection<Location>
    {
        public LocationCollection() { }
        public LocationCollection(IEnumerable<Location> locations) : base(locations) { }

        public void AddRange(IEnumerable<Location> locations)
        {
            foreach (var l in locations) Add(l);
        }

        /// <summary>Locations as "lat,lon lat,lon ...".</summary>
        public static LocationCollection Parse(string source) => Parse(source, false);

        /// <summary>Locations as "lat,lon lat,lon ..." (reversed: "lon,lat lon,lat ...").</summary>
        public static LocationCollection Parse(string source, bool reversed)
        {
            var result = new LocationCollection();
            foreach (var pair in source.Split(new[] { ' ', ';', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var l = Location.Parse(pair);
                result.Add(reversed ? new Location(l.Longitude, l.Latitude) : l);
            }
            return result;
        }

        public override string ToString() => string.Join(" ", this.Select(l => l.ToString()));

        public string ToString(IFormatProvider provider, bool reversed) => string.Join(" ", this.Select(l => l.ToString(provider, reversed)));
    }

    public class LocationCollectionConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) => LocationCollection.Parse((string)value);
    }

    /// <summary>A latitude/longitude box given by its north-west and south-east corners.</summary>
    public struct LocationRect
    {
        public LocationRect(Location northwest, Location southeast)
        {
            Northwest = northwest;
            Southeast = southeast;
        }

        public LocationRect(double north, double west, double width, double height)
            : this(new Location(north, west), new Location(north - height, west + width)) { }

        public Location Northwest { get; set; }
        public Location Southeast { get; set; }
        public Location Northeast => new(North, East);
        public Location Southwest => new(South, West);
        public double North => Northwest.Latitude;
        public double West => Northwest.Longitude;
        public double South => Southeast.Latitude;
        public double East => Southeast.Longitude;
        public double Width => East - West;
        public double Height => North - South;
        public bool IsEmpty => Northwest is null || Southeast is null || Northwest.IsEmpty || Southeast.IsEmpty;
        public Location Center => new((North + South) / 2, (West + East) / 2);

        /// <summary>The map whose size ZoomLevel is computed for.</summary>
        public RadMap MapControl { get; set; }

        /// <summary>The largest zoom level at which MapControl shows the whole box.</summary>
        public double ZoomLevel => MapControl?.BestZoomLevel(this) ?? 1;

        public bool Contains(Location l) => !IsEmpty && l is not null && l.Latitude <= North && l.Latitude >= South && l.Longitude >= West && l.Longitude <= East;

        public bool Intersect(LocationRect other) => Intersects(other);

        /// <summary>Width (longitude) and height (latitude) in degrees.</summary>
        public Size GeoSize => IsEmpty ? Size.Empty : new Size(Math.Abs(Width), Math.Abs(Height));

        public bool Intersects(LocationRect other) => !IsEmpty && !other.IsEmpty && other.West <= East && other.East >= West && other.South <= North && other.North >= South;

        public static LocationRect FromLocations(IEnumerable<Location> locations)
        {
            var list = locations.Where(l => l is not null && !l.IsEmpty).ToList();
            if (list.Count == 0) return default;
            return new LocationRect(new Location(list.Max(l => l.Latitude), list.Min(l => l.Longitude)), new Location(list.Min(l => l.Latitude), list.Max(l => l.Longitude)));
        }
    }

    /// <summary>Zoom levels Min..Max at which an item shows; Empty shows it always.</summary>
    [TypeConverter(typeof(ZoomRangeConverter))]
    public struct ZoomRange : IEquatable<ZoomRange>
    {
        readonly bool _set;

        public ZoomRange(double min, double max)
        {
            Min = min;
            Max = max;
            _set = true;
        }

        public double Min { get; set; }
        public double Max { get; set; }
        public bool IsEmpty => !_set;
        public static ZoomRange Empty => default;

        public bool Contains(double zoom) => IsEmpty || (zoom >= Min && zoom <= Max);

        /// <summary>"min,max" in invariant culture.</summary>
        public static ZoomRange Parse(string source)
        {
            var parts = source.Split(new[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2) throw new FormatException($"'{source}' is not a zoom range.");
            return new ZoomRange(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
        }

        public bool Equals(ZoomRange other) => _set == other._set && Min.Equals(other.Min) && Max.Equals(other.Max);
        public override bool Equals(object obj) => obj is ZoomRange z && Equals(z);
        public override int GetHashCode() => HashCode.Combine(_set, Min, Max);
        public static bool operator ==(ZoomRange a, ZoomRange b) => a.Equals(b);
        public static bool operator !=(ZoomRange a, ZoomRange b) => !a.Equals(b);
        public override string ToString() => ToString(CultureInfo.InvariantCulture);
        public string ToString(IFormatProvider provider) => IsEmpty ? "" : string.Format(provider, "{0},{1}", Min, Max);
    }

    public class ZoomRangeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) => ZoomRange.Parse((string)value);
    }


    public enum DataMember { Location, ZIndex, ZoomRange, MinScale, MaxScale, BaseZoomLevel, HotSpot, Geometry }

    /// <summary>Reads an item's map data (location, z-order, zoom range, scale) for a layer.</summary>
    public interface IMapPropertyAccessor
    {
        double GetDouble(object item, DataMember dataMember);
        HotSpot GetHotspot(object item);
        Location GetLocation(object item);
        int GetZIndex(object item);
        ZoomRange GetZoomRange(object item);
    }

    /// <summary>Reads the members named Location, ZIndex, ZoomRange, BaseZoomLevel, MinScale, MaxScale, HotSpot, or the MapLayer attached values.</summary>
    public class DefaultPropertyAccessor : IMapPropertyAccessor
    {
        static object Member(object item, string name) => item?.GetType().GetProperty(name)?.GetValue(item) ?? item?.GetType().GetField(name)?.GetValue(item);

        public double GetDouble(object item, DataMember dataMember) => Member(item, dataMember.ToString()) is { } v ? Convert.ToDouble(v, CultureInfo.InvariantCulture) : double.NaN;
        public HotSpot GetHotspot(object item) => Member(item, "HotSpot") as HotSpot ?? (item as DependencyObject)?.GetValue(VisualizationLayer.HotSpotProperty) as HotSpot;
        public Location GetLocation(object item) => Member(item, "Location") is Location l ? l : item is DependencyObject d ? VisualizationLayer.GetLocation(d) : Location.Empty;
        public int GetZIndex(object item) => Member(item, "ZIndex") is int z ? z : 0;
        public ZoomRange GetZoomRange(object item) => Member(item, "ZoomRange") is ZoomRange r ? r : item is DependencyObject d ? VisualizationLayer.GetZoomRange(d) : ZoomRange.Empty;
    }

    public interface INotifyLocationChanged
    {
        /// <summary>
        /// No layer subscribes to this event here. An item that raises it is moved only at the
        /// layer panel's next arrange, for example after a pan, a zoom or a resize, whereas the
        /// library's layer repositions such items when the event is raised.
        /// </summary>
        event EventHandler<LocationChangedEventArgs> LocationChanged;
    }

    public class LocationChangedEventArgs : EventArgs
    {
        public LocationChangedEventArgs(Location oldLocation, Location newLocation)
        {
            OldLocation = oldLocation;
            NewLocation = newLocation;
        }

        public Location OldLocation { get; }
        public Location NewLocation { get; }
    }

    // ---- projection, sources and providers

    public interface ISpatialReference
    {
        /// <summary>Logical map coordinates (0..1 over the whole world) of a location.</summary>
        Point GeographicToLogical(Location location);
        Location LogicalToGeographic(Point logicalPoint);
    }

    /// <summary>Web Mercator, the projection of the usual 256-pixel tile sets.</summary>
    public class MercatorProjection : ISpatialReference
    {
        public const double MaxLatitude = 85.05112878;

        public Point GeographicToLogical(Location location)
        {
            var lat = Math.Max(-MaxLatitude, Math.Min(MaxLatitude, location.Latitude)) * Math.PI / 180;
            var x = (location.Longitude + 180) / 360;
            var y = (1 - Math.Log(Math.Tan(lat) + 1 / Math.Cos(lat)) / Math.PI) / 2;
            return new Point(x, y);
        }

        public Location LogicalToGeographic(Point logicalPoint)
        {
            var lon = logicalPoint.X * 360 - 180;
            var n = Math.PI - 2 * Math.PI * logicalPoint.Y;
            var lat = 180 / Math.PI * Math.Atan(Math.Sinh(n));
            return new Location(lat, lon);
        }
    }

    public interface IMapSource
    {
        string UniqueId { get; }
        double Opacity { get; set; }
        void Initialize();
    }

    /// <summary>A tile set: GetTile gives the address of tile (x, y) at a zoom level.</summary>
    public abstract class TiledMapSource : IMapSource
    {
        protected TiledMapSource(int minZoomLevel, int maxZoomLevel, int tileWidth, int tileHeight)
        {
            MinZoomLevel = minZoomLevel;
            MaxZoomLevel = maxZoomLevel;
            TileWidth = tileWidth;
            TileHeight = tileHeight;
        }

        public int MinZoomLevel { get; }
        public int MaxZoomLevel { get; }
        public int TileWidth { get; }
        public int TileHeight { get; }
        public virtual string UniqueId { get; set; } = Guid.NewGuid().ToString();
        public double Opacity { get; set; } = 1;

        public event EventHandler InitializeCompleted;

        /// <summary>
        /// RadMap never calls Initialize on its sources here and draws tiles whether or not
        /// InitializeCompleted was raised, unlike the library's map, which initializes its sources
        /// itself.
        /// </summary>
        public virtual void Initialize() => RaiseInitializeCompleted();

        protected void RaiseInitializeCompleted() => InitializeCompleted?.Invoke(this, EventArgs.Empty);

        /// <summary>Headers sent with every tile request.</summary>
        public System.Net.WebHeaderCollection WebHeaders { get; } = new();

        /// <summary>The address of a tile; tile levels are zoom levels plus 8 (256 = 2^8 pixels per tile at zoom 0).</summary>
        protected abstract Uri GetTile(int tileLevel, int tilePositionX, int tilePositionY);

        protected static int ConvertTileToZoomLevel(int tileLevel) => tileLevel - 8;

        /// <summary>Whether a cached tile address still serves the given tile.</summary>
        protected virtual bool IsValidCacheUri(int tileLevel, int tilePositionX, int tilePositionY, Uri uri) => GetTile(tileLevel, tilePositionX, tilePositionY) == uri;

        internal Uri TileUri(int zoomLevel, int x, int y) => GetTile(zoomLevel + 8, x, y);
    }

    public abstract class MapProviderBase : DependencyObject, IDisposable
    {
        public virtual ISpatialReference SpatialReference { get; } = new MercatorProjection();
        public virtual void Dispose() { }
        internal abstract IEnumerable<IMapSource> Sources { get; }
    }

    /// <summary>A provider drawing tiles from its MapSources (the current one is the first).</summary>
    public class TiledProvider : MapProviderBase
    {
        /// <summary>The provider's sources by UniqueId.</summary>
        public Dictionary<string, IMapSource> MapSources { get; } = new();

        internal override IEnumerable<IMapSource> Sources => MapSources.Values;

        public IMapSource CurrentSource => MapSources.Values.FirstOrDefault();
    }

    // ---- shapes

    public class MapShapeFill
    {
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; } = 1;
    }

    /// <summary>Named values attached to a shape; a value not set reads as the one registered.</summary>
    public class ExtendedPropertySet
    {
        readonly Dictionary<string, (Type Type, object Value)> _properties = new();

        public void RegisterProperty(string propertyKey, string propertyName, Type propertyType, object value) => _properties[propertyKey] = (propertyType, value);

        public IEnumerable<string> Names => _properties.Keys;

        internal object DefaultValue(string propertyKey) => _properties.TryGetValue(propertyKey, out var p) ? p.Value : null;
    }

    public class ExtendedData
    {
        readonly Dictionary<string, object> _values = new();

        public ExtendedData() { }
        public ExtendedData(ExtendedPropertySet extendedPropertySet) => PropertySet = extendedPropertySet;

        public ExtendedPropertySet PropertySet { get; }

        public object GetValue(string propertyName) => _values.TryGetValue(propertyName, out var v) ? v : PropertySet?.DefaultValue(propertyName);
        public void SetValue(string propertyName, object value) => _values[propertyName] = value;

        /// <summary>With checkProperty, a name the property set does not register is refused.</summary>
        public void SetValue(string propertyName, object value, bool checkProperty)
        {
            if (checkProperty && PropertySet?.Names.Contains(propertyName) != true)
                throw new ArgumentException($"'{propertyName}' is not a registered property.", nameof(propertyName));
            SetValue(propertyName, value);
        }
    }

    /// <summary>A shape given in geographic coordinates; a layer draws it as a path.</summary>
    public abstract class MapShapeData : ExtendedDataProvider, INotifyPropertyChanged
    {
        MapShapeFill _fill, _highlight;
        int _zIndex;
        bool _highlighted;

        public MapShapeFill ShapeFill { get => _fill; set { _fill = value; Changed(nameof(ShapeFill)); } }
        public MapShapeFill HighlightFill { get => _highlight; set { _highlight = value; Changed(nameof(HighlightFill)); } }
        public int ZIndex { get => _zIndex; set { _zIndex = value; Changed(nameof(ZIndex)); } }
        public ZoomRange ZoomRange { get; set; }
        public ExtendedData ExtendedData { get; set; } = new();
        public object ToolTip { get; set; }
        public bool IsHighlighted { get => _highlighted; set { _highlighted = value; Changed(nameof(IsHighlighted)); } }

        /// <summary>All locations that bound the shape.</summary>
        public abstract IEnumerable<Location> Locations { get; }

        public LocationRect GeoBounds => LocationRect.FromLocations(Locations);

        /// <summary>The north-west corner of the shape; setting it moves the whole shape there.</summary>
        public override Location Location
        {
            get => GeoBounds.Northwest;
            set
            {
                var from = GeoBounds.Northwest;
                if (value is null || value.IsEmpty || from is null || from.IsEmpty) return;
                Translate(value.Latitude - from.Latitude, value.Longitude - from.Longitude);
                Changed(nameof(Location));
            }
        }

        /// <summary>Moves every point of the shape by the given degrees.</summary>
        protected virtual void Translate(double dLatitude, double dLongitude) { }

        /// <summary>The visual the layer made for this shape.</summary>
        public FrameworkElement Wrapper { get; internal set; }

        public void UseHighlightFill() => IsHighlighted = true;
        public void UseRegularFill() => IsHighlighted = false;

        /// <summary>The shape in the given map's view coordinates.</summary>
        internal abstract Geometry ToGeometry(Func<Location, Point> toView);

        public event PropertyChangedEventHandler PropertyChanged;

        protected void Changed(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    /// <summary>A shape in a box: Location is its top-left corner, Width and Height are in degrees.</summary>
    public abstract class BoxShapeData : MapShapeData
    {
        Location _location;
        double _width, _height;

        public override Location Location { get => _location; set { _location = value; Changed(nameof(Location)); } }
        public double Width { get => _width; set { _width = value; Changed(nameof(Width)); } }
        public double Height { get => _height; set { _height = value; Changed(nameof(Height)); } }

        public override IEnumerable<Location> Locations => new[] { Location, new Location(Location.Latitude - Height, Location.Longitude + Width) };

        private protected Rect ViewRect(Func<Location, Point> toView) => new(toView(Location), toView(new Location(Location.Latitude - Height, Location.Longitude + Width)));
    }

    public class EllipseData : BoxShapeData
    {
        internal override Geometry ToGeometry(Func<Location, Point> toView) => new EllipseGeometry(ViewRect(toView));
    }

    public class RectangleData : BoxShapeData
    {
        internal override Geometry ToGeometry(Func<Location, Point> toView) => new RectangleGeometry(ViewRect(toView));
    }

    public class LineData : MapShapeData
    {
        Location _p1, _p2;

        public Location Point1 { get => _p1; set { _p1 = value; Changed(nameof(Point1)); } }
        public Location Point2 { get => _p2; set { _p2 = value; Changed(nameof(Point2)); } }

        public override IEnumerable<Location> Locations => new[] { Point1, Point2 };

        protected override void Translate(double dLat, double dLon)
        {
            _p1 = new Location(Point1.Latitude + dLat, Point1.Longitude + dLon);
            _p2 = new Location(Point2.Latitude + dLat, Point2.Longitude + dLon);
        }

        internal override Geometry ToGeometry(Func<Location, Point> toView) => new LineGeometry(toView(Point1), toView(Point2));
    }

    public class PolylineData : MapShapeData
    {
        LocationCollection _points = new();

        public LocationCollection Points { get => _points; set { _points = value; Changed(nameof(Points)); } }

        public override IEnumerable<Location> Locations => Points ?? Enumerable.Empty<Location>();

        internal virtual bool IsClosed => false;

        protected override void Translate(double dLat, double dLon) =>
            _points = new LocationCollection(Points.Select(p => new Location(p.Latitude + dLat, p.Longitude + dLon)));

        internal override Geometry ToGeometry(Func<Location, Point> toView)
        {
            var g = new StreamGeometry();
            using (var c = g.Open())
            {
                var pts = Locations.Select(toView).ToList();
                if (pts.Count > 0)
                {
                    c.BeginFigure(pts[0], IsClosed, IsClosed);
                    c.PolyLineTo(pts.Skip(1).ToList(), true, true);
                }
            }
            return g;
        }
    }

    public class PolygonData : PolylineData
    {
        internal override bool IsClosed => true;
    }

    public class LineSegmentData
    {
        public Location Point { get; set; }
    }

    public class PathFigureData
    {
        public Location StartPoint { get; set; }
        public bool IsClosed { get; set; }
        public List<LineSegmentData> Segments { get; } = new();
    }

    public class PathGeometryData
    {
        public List<PathFigureData> Figures { get; } = new();
    }

    public class PathData : MapShapeData
    {
        PathGeometryData _data;

        public PathGeometryData Data { get => _data; set { _data = value; Changed(nameof(Data)); } }

        public override IEnumerable<Location> Locations => Data?.Figures.SelectMany(f => new[] { f.StartPoint }.Concat(f.Segments.Select(s => s.Point))) ?? Enumerable.Empty<Location>();

        internal override Geometry ToGeometry(Func<Location, Point> toView)
        {
            var g = new StreamGeometry();
            using (var c = g.Open())
                foreach (var f in Data?.Figures ?? new List<PathFigureData>())
                {
                    c.BeginFigure(toView(f.StartPoint), f.IsClosed, f.IsClosed);
                    c.PolyLineTo(f.Segments.Select(s => toView(s.Point)).ToList(), true, true);
                }
            return g;
        }
    }

    /// <summary>A pin marking a point, drawn as a small marker whose tip is on the location.</summary>
    public class Pushpin : ContentControl
    {
        public Pushpin()
        {
            Width = 16;
            Height = 24;
            VisualizationLayer.SetHotSpot(this, new HotSpot { X = 0.5, Y = 1 });
            Content = new Path
            {
                Data = Geometry.Parse("M8,0 C3.6,0 0,3.6 0,8 C0,14 8,24 8,24 C8,24 16,14 16,8 C16,3.6 12.4,0 8,0 Z"),
                Fill = Brushes.OrangeRed,
                Stroke = Brushes.White,
                StrokeThickness = 1,
                Stretch = Stretch.Fill,
            };
        }

        public Location Location
        {
            get => VisualizationLayer.GetLocation(this);
            set => VisualizationLayer.SetLocation(this, value);
        }
    }

    // ---- events

    public class MapMouseRoutedEventArgs : RoutedEventArgs
    {
        public MapMouseRoutedEventArgs(RoutedEvent routedEvent, object source, Location location) : base(routedEvent, source) => Location = location;
        public Location Location { get; }
    }

    public delegate void MapMouseRoutedEventHandler(object sender, MapMouseRoutedEventArgs eventArgs);

    public class MapShapeOperationEventArgs : EventArgs
    {
        public MapShapeOperationEventArgs(MapShapeData data, FrameworkElement visualization)
        {
            Data = data;
            Visualization = visualization;
        }

        public MapShapeData Data { get; }
        public FrameworkElement Visualization { get; }
    }

    /// <summary>A layer asks its virtualization source for the items of the visible area.</summary>
    public class MapItemsRequestEventArgs : EventArgs
    {
        readonly VisualizationLayer _layer;

        internal MapItemsRequestEventArgs(VisualizationLayer layer, double minZoom, double maxZoom, Location upperLeft, Location lowerRight, double zoomLevel)
        {
            _layer = layer;
            MinZoom = minZoom;
            MaxZoom = maxZoom;
            UpperLeft = upperLeft;
            LowerRight = lowerRight;
            ZoomLevel = zoomLevel;
        }

        public VisualizationLayer Layer => _layer;
        public double MinZoom { get; }
        public double MaxZoom { get; }
        public double ZoomLevel { get; }
        public Location UpperLeft { get; }
        public Location LowerRight { get; }
        public LocationRect Region => new(UpperLeft, LowerRight);

        public void CompleteItemsRequest(IEnumerable<object> items) => _layer.Dispatcher.BeginInvoke(new Action(() => _layer.SetVirtualItems(items)));
    }

    public interface IMapItemsVirtualizationSource
    {
        void MapItemsRequest(object sender, MapItemsRequestEventArgs eventArgs);
    }

    public class PreviewReadShapeDataCompletedEventArgs : EventArgs
    {
        public PreviewReadShapeDataCompletedEventArgs(IList<MapShapeData> items, Exception error)
        {
            Items = items;
            Error = error;
        }

        public IList<MapShapeData> Items { get; }
        public Exception Error { get; }
    }

    /// <summary>
    /// Turns the items of Source into shapes: the property GeospatialPropertyName holds the geometry as
    /// well-known text (POINT, LINESTRING, POLYGON and their MULTI forms); the item's other properties go
    /// into the shape's ExtendedData. ReadAsync works on a background thread and raises
    /// PreviewReadShapeDataCompleted on the reader's dispatcher.
    /// </summary>
    public class AsyncSqlGeospatialDataReader : DependencyObject
    {
        public System.Collections.IEnumerable Source { get; set; }
        public string GeospatialPropertyName { get; set; }
        const double PointSize = 0.0001;

        public event EventHandler<PreviewReadShapeDataCompletedEventArgs> PreviewReadShapeDataCompleted;

        /// <summary>Starts reading; returns -1 when there is nothing to read (no event follows), else 0.</summary>
        public int ReadAsync()
        {
            var items = Source?.Cast<object>().ToList();
            if (items == null || items.Count == 0 || string.IsNullOrEmpty(GeospatialPropertyName)) return -1;
            var dispatcher = Dispatcher;
            Task.Run(() =>
            {
                var shapes = new List<MapShapeData>();
                Exception error = null;
                try
                {
                    foreach (var item in items)
                    {
                        var props = item.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0).ToList();
                        // Only a string of well-known text is read, so a byte array in this
                        // property yields no shape here, while the library's reader also accepts
                        // well-known binary.
                        var wkt = props.FirstOrDefault(p => p.Name == GeospatialPropertyName)?.GetValue(item) as string;
                        foreach (var shape in ParseWkt(wkt))
                        {
                            foreach (var p in props.Where(p => p.Name != GeospatialPropertyName))
                                shape.ExtendedData.SetValue(p.Name, p.GetValue(item));
                            shapes.Add(shape);
                        }
                    }
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                dispatcher.BeginInvoke(new Action(() => PreviewReadShapeDataCompleted?.Invoke(this, new PreviewReadShapeDataCompletedEventArgs(shapes, error))));
            });
            return 0;
        }

        IEnumerable<MapShapeData> ParseWkt(string wkt)
        {
            if (string.IsNullOrWhiteSpace(wkt)) yield break;
            var text = wkt.Trim();
            var open = text.IndexOf('(');
            if (open < 0) yield break;
            var type = text[..open].Trim().ToUpperInvariant();
            var body = text[open..];
            static IEnumerable<string> Groups(string s)
            {
                // The parenthesised groups one level inside s ("((a),(b))" gives "(a)" and "(b)").
                var depth = 0;
                var start = -1;
                for (var i = 0; i < s.Length; i++)
                {
                    if (s[i] == '(' && ++depth == 2) start = i;
                    else if (s[i] == ')' && depth-- == 2) yield return s.Substring(start, i - start + 1);
                }
            }
            static LocationCollection Points(string s) => new(s.Trim('(', ')', ' ').Split(',', StringSplitOptions.RemoveEmptyEntries).Select(pair =>
            {
                var xy = pair.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                return new Location(double.Parse(xy[1], CultureInfo.InvariantCulture), double.Parse(xy[0], CultureInfo.InvariantCulture));
            }));
            switch (type)
            {
                case "POINT":
                    var p = Points(body)[0];
                    yield return new EllipseData { Location = new Location(p.Latitude + PointSize / 2, p.Longitude - PointSize / 2), Width = PointSize, Height = PointSize };
                    break;
                case "MULTIPOINT":
                    foreach (var q in Points(body.Replace("(", "").Replace(")", "")))
                        yield return new EllipseData { Location = new Location(q.Latitude + PointSize / 2, q.Longitude - PointSize / 2), Width = PointSize, Height = PointSize };
                    break;
                case "LINESTRING":
                    yield return new PolylineData { Points = Points(body) };
                    break;
                case "MULTILINESTRING":
                    foreach (var g in Groups(body)) yield return new PolylineData { Points = Points(g) };
                    break;
                case "POLYGON":
                    yield return new PolygonData { Points = Points(Groups(body).First()) };
                    break;
                case "MULTIPOLYGON":
                    foreach (var polygon in Groups(body)) yield return new PolygonData { Points = Points(Groups(polygon).First()) };
                    break;
            }
        }
    }

    public class ZoomLevelGrid
    {
        public ZoomLevelGrid() { }
        public ZoomLevelGrid(double minZoom) => MinZoom = minZoom;
        public double MinZoom { get; set; }
    }

    // ---- the map

    /// <summary>The map: draws the provider's tiles for Center and ZoomLevel and hosts the layers (its items).</summary>
    public class RadMap : ItemsControl, IDisposable
    {
        const int TileSize = 256;

        public static readonly DependencyProperty CenterProperty =
            DependencyProperty.Register(nameof(Center), typeof(Location), typeof(RadMap), new FrameworkPropertyMetadata(new Location(0, 0), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((RadMap)d).OnViewChanged(CenterChangedEvent)));

        public static readonly DependencyProperty ZoomLevelProperty =
            DependencyProperty.Register(nameof(ZoomLevel), typeof(double), typeof(RadMap), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((RadMap)d).OnViewChanged(ZoomChangedEvent), (d, v) => ((RadMap)d).CoerceZoom((double)v)));

        public static readonly DependencyProperty ProviderProperty =
            DependencyProperty.Register(nameof(Provider), typeof(MapProviderBase), typeof(RadMap), new PropertyMetadata(null, (d, _) => ((RadMap)d).InvalidateVisual()));

        public static readonly RoutedEvent MapMouseClickEvent = EventManager.RegisterRoutedEvent("MapMouseClick", RoutingStrategy.Bubble, typeof(MapMouseRoutedEventHandler), typeof(RadMap));
        public static readonly RoutedEvent MapMouseDoubleClickEvent = EventManager.RegisterRoutedEvent("MapMouseDoubleClick", RoutingStrategy.Bubble, typeof(MapMouseRoutedEventHandler), typeof(RadMap));
        public static readonly RoutedEvent CenterChangedEvent = EventManager.RegisterRoutedEvent("CenterChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RadMap));
        public static readonly RoutedEvent ZoomChangedEvent = EventManager.RegisterRoutedEvent("ZoomChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RadMap));
        public static readonly RoutedEvent PanningFinishedEvent = EventManager.RegisterRoutedEvent("PanningFinished", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RadMap));

        readonly Dictionary<string, BitmapImage> _tiles = new();
        Point? _dragStart;
        Point _dragCenter;
        bool _dragged;

        public RadMap()
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Grid)));
            ClipToBounds = true;
            Background = Brushes.Transparent;
            Focusable = true;
        }

        /// <summary>The centre of the view. Copies go in and out, so a location changed in place and set again moves the map.</summary>
        public Location Center
        {
            get => ((Location)GetValue(CenterProperty))?.Copy();
            set => SetValue(CenterProperty, value?.Copy());
        }

        public double ZoomLevel
        {
            get => (double)GetValue(ZoomLevelProperty);
            set => SetValue(ZoomLevelProperty, value);
        }

        public MapProviderBase Provider
        {
            get => (MapProviderBase)GetValue(ProviderProperty);
            set => SetValue(ProviderProperty, value);
        }

        public double MinZoomLevel { get; set; } = 1;
        public double MaxZoomLevel { get; set; } = 20;

        ISpatialReference Projection => Provider?.SpatialReference ?? new MercatorProjection();
        double WorldSize => TileSize * Math.Pow(2, ZoomLevel);

        public event MapMouseRoutedEventHandler MapMouseClick { add => AddHandler(MapMouseClickEvent, value); remove => RemoveHandler(MapMouseClickEvent, value); }
        public event MapMouseRoutedEventHandler MapMouseDoubleClick { add => AddHandler(MapMouseDoubleClickEvent, value); remove => RemoveHandler(MapMouseDoubleClickEvent, value); }
        public event RoutedEventHandler CenterChanged { add => AddHandler(CenterChangedEvent, value); remove => RemoveHandler(CenterChangedEvent, value); }
        public event RoutedEventHandler PanningFinished { add => AddHandler(PanningFinishedEvent, value); remove => RemoveHandler(PanningFinishedEvent, value); }

        /// <summary>Raised when Center, ZoomLevel or the size changed, so layers place their items again.</summary>
        internal event EventHandler ViewChanged;

        object CoerceZoom(double zoom) => Math.Max(MinZoomLevel, Math.Min(MaxZoomLevel, zoom));

        void OnViewChanged(RoutedEvent routedEvent)
        {
            InvalidateVisual();
            ViewChanged?.Invoke(this, EventArgs.Empty);
            RaiseEvent(new RoutedEventArgs(routedEvent, this));
        }

        /// <summary>The view position (pixels from the top left) of a location.</summary>
        public Point LocationToViewPoint(Location location)
        {
            var world = WorldSize;
            var c = Projection.GeographicToLogical(Center);
            var p = Projection.GeographicToLogical(location);
            return new Point((p.X - c.X) * world + ActualWidth / 2, (p.Y - c.Y) * world + ActualHeight / 2);
        }

        public Location ViewPointToLocation(Point point)
        {
            var world = WorldSize;
            var c = Projection.GeographicToLogical(Center);
            return Projection.LogicalToGeographic(new Point(c.X + (point.X - ActualWidth / 2) / world, c.Y + (point.Y - ActualHeight / 2) / world));
        }

        /// <summary>The box the view shows now.</summary>
        public LocationRect GetViewRect() => new(ViewPointToLocation(new Point(0, 0)), ViewPointToLocation(new Point(ActualWidth, ActualHeight)));

        public LocationRect LocationRect => GetViewRect();

        internal double BestZoomLevel(LocationRect rect)
        {
            var nw = Projection.GeographicToLogical(rect.Northwest);
            var se = Projection.GeographicToLogical(rect.Southeast);
            var w = Math.Max(1e-12, Math.Abs(se.X - nw.X));
            var h = Math.Max(1e-12, Math.Abs(se.Y - nw.Y));
            var width = ActualWidth > 0 ? ActualWidth : 800;
            var height = ActualHeight > 0 ? ActualHeight : 600;
            return Math.Max(MinZoomLevel, Math.Min(MaxZoomLevel, Math.Floor(Math.Log2(Math.Min(width / (w * TileSize), height / (h * TileSize))))));
        }

        /// <summary>Centres the view on the box and picks the largest zoom level that shows it whole.</summary>
        public void SetView(LocationRect rect, bool useSpringAnimations = false)
        {
            // useSpringAnimations is ignored, so the view jumps to the new Center and ZoomLevel at
            // once, where the library animates the change when the flag is true.
            if (rect.IsEmpty) return;
            var nw = Projection.GeographicToLogical(rect.Northwest);
            var se = Projection.GeographicToLogical(rect.Southeast);
            var zoom = BestZoomLevel(rect);
            Center = Projection.LogicalToGeographic(new Point((nw.X + se.X) / 2, (nw.Y + se.Y) / 2));
            ZoomLevel = zoom;
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            ViewChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            dc.DrawRectangle(Background ?? Brushes.Transparent, null, new Rect(RenderSize));
            if ((Provider as TiledProvider)?.CurrentSource is not TiledMapSource source) return;
            var level = (int)Math.Round(Math.Max(source.MinZoomLevel, Math.Min(source.MaxZoomLevel, ZoomLevel)));
            var scale = Math.Pow(2, ZoomLevel - level);
            var tileSize = source.TileWidth * scale;
            var count = 1 << level;
            var c = Projection.GeographicToLogical(Center);
            var originX = ActualWidth / 2 - c.X * count * tileSize;
            var originY = ActualHeight / 2 - c.Y * count * tileSize;
            var x0 = Math.Max(0, (int)Math.Floor(-originX / tileSize));
            var y0 = Math.Max(0, (int)Math.Floor(-originY / tileSize));
            var x1 = Math.Min(count - 1, (int)Math.Floor((ActualWidth - originX) / tileSize));
            var y1 = Math.Min(count - 1, (int)Math.Floor((ActualHeight - originY) / tileSize));
            for (var x = x0; x <= x1; x++)
                for (var y = y0; y <= y1; y++)
                    if (Tile(source, level, x, y) is { } image)
                        dc.DrawImage(image, new Rect(originX + x * tileSize, originY + y * tileSize, tileSize, tileSize));
        }

        BitmapImage Tile(TiledMapSource source, int level, int x, int y)
        {
            // Tiles load through BitmapImage from this address alone, so the source's WebHeaders
            // are never sent here, unlike the library, which adds them to its tile requests.
            var uri = source.TileUri(level, x, y);
            if (uri == null) return null;
            var key = uri.ToString();
            // This cache is keyed only by the tile address and never calls IsValidCacheUri, which
            // the library uses to decide whether a cached tile may still be used.
            if (_tiles.TryGetValue(key, out var image)) return image;
            try
            {
                image = new BitmapImage();
                image.BeginInit();
                image.UriSource = uri;
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                if (image.IsDownloading) image.DownloadCompleted += (_, _) => InvalidateVisual();
            }
            catch (Exception)
            {
                image = null;
            }
            if (_tiles.Count > 512) _tiles.Clear();
            _tiles[key] = image;
            return image;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.ClickCount == 2)
            {
                RaiseEvent(new MapMouseRoutedEventArgs(MapMouseDoubleClickEvent, this, ViewPointToLocation(e.GetPosition(this))));
                return;
            }
            _dragStart = e.GetPosition(this);
            _dragCenter = Projection.GeographicToLogical(Center);
            _dragged = false;
            CaptureMouse();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_dragStart is not { } start || e.LeftButton != MouseButtonState.Pressed) return;
            var p = e.GetPosition(this);
            if (!_dragged && (p - start).Length < SystemParameters.MinimumHorizontalDragDistance) return;
            _dragged = true;
            var world = WorldSize;
            Center = Projection.LogicalToGeographic(new Point(_dragCenter.X - (p.X - start.X) / world, _dragCenter.Y - (p.Y - start.Y) / world));
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (_dragStart == null) return;
            _dragStart = null;
            ReleaseMouseCapture();
            if (_dragged) RaiseEvent(new RoutedEventArgs(PanningFinishedEvent, this));
            else RaiseEvent(new MapMouseRoutedEventArgs(MapMouseClickEvent, this, ViewPointToLocation(e.GetPosition(this))));
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (e.Handled) return;
            var p = e.GetPosition(this);
            var anchor = ViewPointToLocation(p);
            ZoomLevel = Math.Round(ZoomLevel) + Math.Sign(e.Delta);
            var moved = LocationToViewPoint(anchor);
            var world = WorldSize;
            var c = Projection.GeographicToLogical(Center);
            Center = Projection.LogicalToGeographic(new Point(c.X + (moved.X - p.X) / world, c.Y + (moved.Y - p.Y) / world));
            e.Handled = true;
        }

        public void Dispose()
        {
            _tiles.Clear();
            Provider?.Dispose();
        }
    }

    /// <summary>Places each item at its location on the owning map.</summary>
    public class MapLayerPanel : Panel
    {
        internal VisualizationLayer Layer => ItemsControl.GetItemsOwner(this) as VisualizationLayer;

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in InternalChildren) child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return new Size(double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width, double.IsInfinity(availableSize.Height) ? 0 : availableSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var layer = Layer;
            foreach (UIElement child in InternalChildren)
            {
                if (layer?.Map is not { } map || child is not MapItemContainer container)
                {
                    child.Arrange(new Rect(child.DesiredSize));
                    continue;
                }
                var visible = layer.IsVisibleAtZoom(container.Item, map.ZoomLevel);
                child.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                if (container.Item is MapShapeData)
                {
                    child.Arrange(new Rect(finalSize));
                    continue;
                }
                var location = layer.LocationOf(container);
                if (location is null || location.IsEmpty)
                {
                    child.Arrange(new Rect(child.DesiredSize));
                    continue;
                }
                var p = map.LocationToViewPoint(location);
                var hot = layer.HotSpotOf(container)?.Offset(child.DesiredSize) ?? new Point(child.DesiredSize.Width / 2, child.DesiredSize.Height / 2);
                child.Arrange(new Rect(new Point(p.X - hot.X, p.Y - hot.Y), child.DesiredSize));
            }
            return finalSize;
        }
    }

    /// <summary>The container of one layer item.</summary>
    public class MapItemContainer : ContentControl
    {
        internal object Item { get; set; }
        internal Path ShapePath { get; set; }
    }

    /// <summary>
    /// A layer of the map: MapShapeData items are drawn as paths (ShapeFill, HighlightFill on mouse over),
    /// other items through ItemTemplate at the location the PropertyAccessor gives them.
    /// With a VirtualizationSource the layer asks it for the items of the visible area.
    /// </summary>
    public partial class VisualizationLayer : ItemsControl, IDisposable
    {
        public static readonly DependencyProperty LocationProperty =
            DependencyProperty.RegisterAttached("Location", typeof(Location), typeof(VisualizationLayer), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsParentArrange));

        public static readonly DependencyProperty HotSpotProperty =
            DependencyProperty.RegisterAttached("HotSpot", typeof(HotSpot), typeof(VisualizationLayer), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsParentArrange));

        public static readonly DependencyProperty ZoomRangeProperty =
            DependencyProperty.RegisterAttached("ZoomRange", typeof(ZoomRange), typeof(VisualizationLayer), new FrameworkPropertyMetadata(ZoomRange.Empty, FrameworkPropertyMetadataOptions.AffectsParentArrange));

        public static Location GetLocation(DependencyObject d) => (Location)d.GetValue(LocationProperty);
        public static void SetLocation(DependencyObject d, Location value) => d.SetValue(LocationProperty, value);
        public static HotSpot GetHotSpot(DependencyObject d) => (HotSpot)d.GetValue(HotSpotProperty);
        public static void SetHotSpot(DependencyObject d, HotSpot value) => d.SetValue(HotSpotProperty, value);
        public static ZoomRange GetZoomRange(DependencyObject d) => (ZoomRange)d.GetValue(ZoomRangeProperty);

        RadMap _map;
        IMapItemsVirtualizationSource _virtualizationSource;

        public VisualizationLayer()
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(MapLayerPanel)));
            Loaded += (_, _) => AttachMap();
            Unloaded += (_, _) => DetachMap();
        }

        internal RadMap Map => _map ??= FindMap();

        public IMapPropertyAccessor PropertyAccessor { get; set; } = new DefaultPropertyAccessor();
        public bool UseDefaultPropertyAccessor { get; set; } = true;
        /// <summary>
        /// ZoomLevelGridList is kept but never read here, so a virtualization request always covers
        /// the whole visible box in one call, whereas the library splits its requests by the grid
        /// cells this list defines.
        /// </summary>
        public List<ZoomLevelGrid> ZoomLevelGridList { get; } = new();
        public ObservableCollection<object> SelectedItems { get; } = new();

        public IMapItemsVirtualizationSource VirtualizationSource
        {
            get => _virtualizationSource;
            set
            {
                _virtualizationSource = value;
                RequestItems();
            }
        }

        public event EventHandler<MapShapeOperationEventArgs> MapShapeVisualizationCreated;
        public event EventHandler<MapShapeOperationEventArgs> MapShapeVisualizationRemoved;

        IMapPropertyAccessor Accessor => UseDefaultPropertyAccessor || PropertyAccessor == null ? new DefaultPropertyAccessor() : PropertyAccessor;

        RadMap FindMap()
        {
            for (DependencyObject d = this; d != null; d = VisualTreeHelper.GetParent(d) ?? LogicalTreeHelper.GetParent(d))
                if (d is RadMap m) return m;
            return null;
        }

        void AttachMap()
        {
            _map = FindMap();
            if (_map != null) _map.ViewChanged += OnMapViewChanged;
            RequestItems();
        }

        void DetachMap()
        {
            if (_map != null) _map.ViewChanged -= OnMapViewChanged;
            _map = null;
        }

        void OnMapViewChanged(object sender, EventArgs e)
        {
            UpdateShapes();
            (ItemsHost as Panel)?.InvalidateArrange();
            RequestItems();
        }

        Panel ItemsHost
        {
            get
            {
                Panel found = null;
                void Walk(DependencyObject d)
                {
                    for (var i = 0; found == null && i < VisualTreeHelper.GetChildrenCount(d); i++)
                    {
                        var c = VisualTreeHelper.GetChild(d, i);
                        if (c is MapLayerPanel p) found = p;
                        else Walk(c);
                    }
                }
                Walk(this);
                return found;
            }
        }

        void RequestItems()
        {
            if (_virtualizationSource == null || Map is not { ActualWidth: > 0 } map) return;
            var rect = map.GetViewRect();
            _virtualizationSource.MapItemsRequest(this, new MapItemsRequestEventArgs(this, map.MinZoomLevel, map.MaxZoomLevel, rect.Northwest, rect.Southeast, map.ZoomLevel));
        }

        /// <summary>Asks the virtualization source for the visible area's items again.</summary>
        public void RefreshVirtualSource() => RequestItems();

        internal void SetVirtualItems(IEnumerable<object> items)
        {
            if (ItemsSource != null) return;
            Items.Clear();
            foreach (var item in items ?? Enumerable.Empty<object>()) Items.Add(item);
        }

        internal bool IsVisibleAtZoom(object item, double zoom)
        {
            var range = item is MapShapeData shape ? shape.ZoomRange : Accessor.GetZoomRange(item);
            return range.Contains(zoom);
        }

        internal Location LocationOf(MapItemContainer container)
        {
            var l = Accessor.GetLocation(container.Item);
            if (!(l is null || l.IsEmpty)) return l;
            return container.Content is DependencyObject d && VisualTreeHelper.GetChildrenCount(container) > 0 ? FirstLocation(container) : VisualizationLayer.GetLocation(container);
        }

        static Location FirstLocation(DependencyObject d)
        {
            var own = VisualizationLayer.GetLocation(d);
            if (own is not null && !own.IsEmpty) return own;
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++)
            {
                var l = FirstLocation(VisualTreeHelper.GetChild(d, i));
                if (!(l is null || l.IsEmpty)) return l;
            }
            return Location.Empty;
        }

        internal HotSpot HotSpotOf(MapItemContainer container) => Accessor.GetHotspot(container.Item) ?? VisualizationLayer.GetHotSpot(container) ?? (container.Content as DependencyObject)?.GetValue(VisualizationLayer.HotSpotProperty) as HotSpot;

        protected override DependencyObject GetContainerForItemOverride() => new MapItemContainer();
        protected override bool IsItemItsOwnContainerOverride(object item) => item is MapItemContainer;

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            var container = (MapItemContainer)element;
            container.Item = item;
            if (item is MapShapeData shape)
            {
                var path = new Path();
                container.ShapePath = path;
                container.Content = path;
                Panel.SetZIndex(container, shape.ZIndex);
                ApplyFill(shape, path);
                path.MouseEnter += (_, _) => { shape.IsHighlighted = true; ApplyFill(shape, path); };
                path.MouseLeave += (_, _) => { shape.IsHighlighted = false; ApplyFill(shape, path); };
                if (shape.ToolTip != null) path.ToolTip = shape.ToolTip;
                shape.PropertyChanged += (_, _) =>
                {
                    Panel.SetZIndex(container, shape.ZIndex);
                    ApplyFill(shape, path);
                    UpdateShape(container);
                };
                UpdateShape(container);
                shape.Wrapper = path;
                MapShapeVisualizationCreated?.Invoke(this, new MapShapeOperationEventArgs(shape, path));
                return;
            }
            base.PrepareContainerForItemOverride(element, item);
            Panel.SetZIndex(container, Accessor.GetZIndex(item));
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);
            if (item is MapShapeData shape && element is MapItemContainer { ShapePath: { } path })
            {
                shape.Wrapper = null;
                MapShapeVisualizationRemoved?.Invoke(this, new MapShapeOperationEventArgs(shape, path));
            }
        }

        static void ApplyFill(MapShapeData shape, Path path)
        {
            var fill = (shape.IsHighlighted ? shape.HighlightFill : null) ?? shape.ShapeFill;
            path.Fill = fill?.Fill;
            path.Stroke = fill?.Stroke ?? Brushes.Black;
            path.StrokeThickness = fill?.StrokeThickness ?? 1;
        }

        void UpdateShape(MapItemContainer container)
        {
            if (Map is { } map && container.Item is MapShapeData shape && container.ShapePath != null)
                container.ShapePath.Data = shape.ToGeometry(map.LocationToViewPoint);
        }

        void UpdateShapes()
        {
            foreach (var item in Items)
                if (ItemContainerGenerator.ContainerFromItem(item) is MapItemContainer c) UpdateShape(c);
        }

        /// <summary>The box holding all the given items (shapes by their bounds, others by their location).</summary>
        public LocationRect GetBestView(IEnumerable<object> items) => BestView(items);

        LocationRect BestView(IEnumerable<object> items) =>
            LocationRect.FromLocations(items.SelectMany(i => i is MapShapeData s ? s.Locations : new[] { Accessor.GetLocation(i) }));

        /// <summary>Builds the items' visuals again.</summary>
        public void ResetItems(bool raiseLayoutUpdatedEvent = true)
        {
            Items.Refresh();
            if (raiseLayoutUpdatedEvent) UpdateLayout();
        }

        public void Select(object item)
        {
            if (!SelectedItems.Contains(item)) SelectedItems.Add(item);
        }

        public void ClearSelection() => SelectedItems.Clear();

        public void Dispose()
        {
            DetachMap();
            SelectedItems.Clear();
        }
    }

    /// <summary>A layer for large item sets; the same as VisualizationLayer here.</summary>
    public class VirtualizationLayer : VisualizationLayer { }
}
