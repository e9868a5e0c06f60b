/*
 * Builds geocoding results from GeoJSON features. It reads the coordinates from a Point geometry
 * and reads type, key, name and address parts from feature properties through
 * MapGeoJsonUtil.TryFindPropertyValue. Any property that is missing or fails to parse leaves its
 * default: the enum's default value for Type and Key, or an empty string for Name and Address.
 * DisplayName then turns the result into text for display.
 */
#region

using System;
using System.Collections.Generic;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using Belbeno.Oik.Modules.Map.Util;
using Belbeno.Oik.Utils;

#endregion

namespace Belbeno.Oik.Modules.Map.V2Model
{
    public class MapGeocodeResult
    {
        #region Constructors and Destructors

        /// <summary>
        /// Only CreateFromFeature uses this constructor, and it fills the private setters
        /// afterwards.
        /// </summary>
        private MapGeocodeResult()
        {
        }

        public MapGeocodeResult(MapGeocodingType type, MapGeocodingKey key,
            String name, String address, Double centerLatitude,
            Double centerLongitude)
        {
            Type = type;
            Key = key;
            Name = name;
            Address = address;
            CenterLatitude = centerLatitude;
            CenterLongitude = centerLongitude;
        }

        #endregion

        public MapGeocodingType Type { get; private set; }

        public MapGeocodingKey Key { get; private set; }

        public String DisplayName
        {
            get
            {
                // A nameless result shows its type description; a nameless result of the Default
                // (Unknown) type shows an empty string.
                if (String.IsNullOrEmpty(Name))
                {
                    if (Type == MapGeocodingType.Unknown)
                        return String.Empty;
                    return Type.GetDescription();
                }
                return Name;
            }
        }

        public String Name { get; private set; } = String.Empty;

        public String Address { get; private set; } = String.Empty;

        public Double CenterLatitude { get; private set; }

        public Double CenterLongitude { get; private set; }

        public static MapGeocodeResult CreateFromFeature(Feature feature)
        {
            // A null feature gives a null result.
            if (feature == null)
                return null;

            MapGeocodeResult result = new MapGeocodeResult();

            // Any geometry other than a Point also gives null, so callers must check the result.
            if (!(feature.Geometry is Point point))
                return null;
            result.CenterLatitude = point.Coordinates.Latitude;
            result.CenterLongitude = point.Coordinates.Longitude;

            // Enum names are matched case-insensitively, so a lower-case value from the feature
            // still matches a member name. An unknown name leaves Type unchanged.
            if (MapGeoJsonUtil.TryFindPropertyValue(feature, "type", 
                    out String type)
             && Enum.TryParse<MapGeocodingType>(type, true, out MapGeocodingType resultType))
                result.Type = resultType;

            if (MapGeoJsonUtil.TryFindPropertyValue(feature, "osm_key", 
                    out String key)
             && Enum.TryParse<MapGeocodingKey>(key, true, out MapGeocodingKey resultKey))
                result.Key = resultKey;

            // Name keeps its empty-string initializer when the feature has no name property, which
            // makes DisplayName fall back to the type.
            if (MapGeoJsonUtil.TryFindPropertyValue(feature, MapDefs.PropertyName, 
                    out String name))
                result.Name = name;

            // Address parts are collected in city, district, street, house-number order, and
            // absent ones are skipped.
            List<String> addrParts = new List<string>();

            if (MapGeoJsonUtil.TryFindPropertyValue(feature, "city", 
                    out String city))
                addrParts.Add(city);
            if (MapGeoJsonUtil.TryFindPropertyValue(feature, "district", 
                    out String district))
                addrParts.Add(district);
            if (MapGeoJsonUtil.TryFindPropertyValue(feature, "street", 
                    out String street))
                addrParts.Add(street);
            if (MapGeoJsonUtil.TryFindPropertyValue(feature, "housenumber", 
                    out String housenumber))
                addrParts.Add(housenumber);

            // For example, a feature with only city "A" and street "B" gives "A, B". With no parts
            // found, Address becomes an empty string.
            result.Address = String.Join(", ", addrParts);

            return result;
        }
    }
}
