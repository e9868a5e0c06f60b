// Stand-in for GeoJSON.Net (GeoJSON.Net.Feature): Feature and FeatureCollection as the map module
// stores them (GeoJSON text through Newtonsoft.Json).
using GeoJSON.Net.Geometry;
using Newtonsoft.Json;

namespace GeoJSON.Net.Feature
{
    /// <summary>
    /// Unlike the library's Feature, which derives from GeoJSONObject, this class has no bbox or
    /// crs members, so those fields are dropped on reading.
    /// </summary>
    public class Feature
    {
        [JsonConstructor]
        public Feature(IGeometryObject geometry, IDictionary<string, object> properties = null, string id = null)
        {
            Geometry = geometry;
            Properties = properties ?? new Dictionary<string, object>();
            Id = id;
        }

        [JsonProperty("type", Order = -2), JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public GeoJSONObjectType Type => GeoJSONObjectType.Feature;

        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        public string Id { get; }

        [JsonProperty("geometry")]
        public IGeometryObject Geometry { get; }

        [JsonProperty("properties")]
        public IDictionary<string, object> Properties { get; }
    }

    public class FeatureCollection
    {
        [JsonConstructor]
        public FeatureCollection(List<Feature> features) => Features = features ?? new List<Feature>();

        [JsonProperty("type", Order = -2), JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public GeoJSONObjectType Type => GeoJSONObjectType.FeatureCollection;

        [JsonProperty("features")]
        public List<Feature> Features { get; }
    }
}
