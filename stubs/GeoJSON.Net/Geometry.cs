// Stand-in for GeoJSON.Net (GeoJSON.Net.Geometry): the geometry types the map module reads and writes,
// serialized by Newtonsoft.Json in the GeoJSON form ("type" + "coordinates", positions as [lon, lat(, alt)]).
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GeoJSON.Net
{
    /// <summary>
    /// Unlike GeoJSON.Net's enum, this one has no MultiPoint, MultiLineString or MultiPolygon
    /// members, so the numeric values of the later members differ and those geometry types can be
    /// neither read nor written here.
    /// </summary>
    public enum GeoJSONObjectType { Point, LineString, Polygon, GeometryCollection, Feature, FeatureCollection }
}

namespace GeoJSON.Net.Geometry
{
    public interface IPosition
    {
        double? Altitude { get; }
        double Latitude { get; }
        double Longitude { get; }
    }

    public class Position : IPosition
    {
        public Position(double latitude, double longitude, double? altitude = null)
        {
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
        }

        public double? Altitude { get; }
        public double Latitude { get; }
        public double Longitude { get; }
    }

    [JsonConverter(typeof(GeometryConverter))]
    public interface IGeometryObject
    {
        GeoJSONObjectType Type { get; }
    }

    [JsonConverter(typeof(GeometryConverter))]
    public class Point : IGeometryObject
    {
        public Point(IPosition coordinates) => Coordinates = coordinates ?? throw new ArgumentNullException(nameof(coordinates));
        public GeoJSONObjectType Type => GeoJSONObjectType.Point;
        public IPosition Coordinates { get; }
    }

    [JsonConverter(typeof(GeometryConverter))]
    public class LineString : IGeometryObject
    {
        public LineString(IEnumerable<IPosition> coordinates)
        {
            Coordinates = (coordinates ?? throw new ArgumentNullException(nameof(coordinates))).ToList().AsReadOnly();
            if (Coordinates.Count < 2) throw new ArgumentOutOfRangeException(nameof(coordinates), "According to the GeoJSON v1.0 spec a LineString must have at least two or more positions.");
        }

        public GeoJSONObjectType Type => GeoJSONObjectType.LineString;
        public IReadOnlyCollection<IPosition> Coordinates { get; }
    }

    [JsonConverter(typeof(GeometryConverter))]
    public class Polygon : IGeometryObject
    {
        /// <summary>
        /// Rings are not checked here; GeoJSON.Net's Polygon throws unless every ring is a closed
        /// LineString of at least four positions.
        /// </summary>
        public Polygon(IEnumerable<LineString> coordinates) => Coordinates = (coordinates ?? throw new ArgumentNullException(nameof(coordinates))).ToList().AsReadOnly();
        public GeoJSONObjectType Type => GeoJSONObjectType.Polygon;
        public IReadOnlyCollection<LineString> Coordinates { get; }
    }

    [JsonConverter(typeof(GeometryConverter))]
    public class GeometryCollection : IGeometryObject
    {
        public GeometryCollection(IEnumerable<IGeometryObject> geometries) => Geometries = (geometries ?? throw new ArgumentNullException(nameof(geometries))).ToList().AsReadOnly();
        public GeoJSONObjectType Type => GeoJSONObjectType.GeometryCollection;
        public IReadOnlyCollection<IGeometryObject> Geometries { get; }
    }

    /// <summary>Reads and writes the geometries above in their GeoJSON form.</summary>
    public class GeometryConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => typeof(IGeometryObject).IsAssignableFrom(objectType);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => ToJson((IGeometryObject)value).WriteTo(writer);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            return token.Type == JTokenType.Null ? null : FromJson((JObject)token);
        }

        static JArray Pos(IPosition p) => p.Altitude.HasValue ? new JArray(p.Longitude, p.Latitude, p.Altitude.Value) : new JArray(p.Longitude, p.Latitude);

        static IPosition Pos(JToken t) => new Position((double)t[1], (double)t[0], t.Count() > 2 ? (double?)t[2] : null);

        static JObject ToJson(IGeometryObject g)
        {
            var o = new JObject { ["type"] = g.Type.ToString() };
            switch (g)
            {
                case Point p: o["coordinates"] = Pos(p.Coordinates); break;
                case LineString l: o["coordinates"] = new JArray(l.Coordinates.Select(Pos)); break;
                case Polygon pg: o["coordinates"] = new JArray(pg.Coordinates.Select(r => new JArray(r.Coordinates.Select(Pos)))); break;
                case GeometryCollection c: o["geometries"] = new JArray(c.Geometries.Select(ToJson)); break;
                default: throw new JsonSerializationException($"Geometry {g.Type} is not supported");
            }
            return o;
        }

        internal static IGeometryObject FromJson(JObject o)
        {
            var type = (string)o["type"];
            var c = o["coordinates"];
            return type switch
            {
                "Point" => new Point(Pos(c)),
                "LineString" => new LineString(c.Select(Pos)),
                "Polygon" => new Polygon(c.Select(r => new LineString(r.Select(Pos)))),
                "GeometryCollection" => new GeometryCollection(o["geometries"].Select(g => FromJson((JObject)g))),
                _ => throw new JsonSerializationException($"Geometry type {type} is not supported"),
            };
        }
    }
}
