/*
 * Converts map placemarks to and from GeoJSON using GeoJSON.Net types serialized by Json.NET.
 * Import reads a feature collection from a file and turns each feature into a DTO keyed by a Guid:
 * it reuses the "_OikId" property when it parses, and otherwise creates a new id and writes it
 * back into the feature before serializing. Placemark fields live in the feature's property bag
 * under "name", "_OikL" and "_OikB". UpdatePlacemarkPropertiesWithFeature copies them out to the
 * placemark, and UpdatePlacemarkFeatureWithProperties writes them back in. Export writes the
 * placemarks' features as one collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppBaseNs.DataServices;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using Belbeno.Oik.Modules.Map.V2Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Belbeno.Oik.Modules.Map.Util;

    public static class MapGeoJsonUtil
    {
        /// <summary>
        /// Each feature yields one DTO whose Feature text is serialized after the id is settled, so
        /// the text and the DTO Id carry the same Guid.
        /// </summary>
        public static List<MapPlacemarkDto> ImportFromGeoJsonFile(string filePath)
        {
            var text = File.ReadAllText(filePath);
            var featureCollection = JsonConvert.DeserializeObject<FeatureCollection>(text);

            return featureCollection.Features.Select(f =>
            {
                Guid id;

                if (TryFindOikId(f, out Guid existingId))
                {
                    id = existingId;
                }
                else
                {
                    id = Guid.NewGuid();
                    // Storing the new id in the feature makes it part of the serialized text, so a
                    // later import of that text reuses the id instead of creating another.
                    f.Properties["_OikId"] = id;
                }

                return new MapPlacemarkDto() { Id = id, Feature = SerializeFeature(f) };
            }).ToList();
        }

        public static void ExportToGeoJsonFile(string filePath, List<MapPlacemark> placemarks)
        {
            // Only the Feature objects are written, so Name, LayerName and Bindings reach the file
            // only as far as they were copied into the feature properties, for example by
            // UpdatePlacemarkFeatureWithProperties.
            var featureCollection = new FeatureCollection(placemarks.Select(p => p.Feature).ToList());
            var text = JsonConvert.SerializeObject(featureCollection);

            File.WriteAllText(filePath, text);
        }

        /// <summary>
        /// Rejects null or empty text with an exception; otherwise replaces the placemark's Feature
        /// and then refreshes Name, LayerName and Bindings from its properties.
        /// </summary>
        public static void DeserializePlacemarkFeature(MapPlacemark placemark, string feature)
        {
            if (string.IsNullOrEmpty(feature))
            {
                throw new Exception("Отсутствует описатель метки");
            }

            placemark.Feature = JsonConvert.DeserializeObject<Feature>(feature);

            UpdatePlacemarkPropertiesWithFeature(placemark);
        }

        /// <summary>
        /// A missing or non-string "name" sets Name to null, while the same case for "_OikL" sets
        /// LayerName to an empty string.
        /// </summary>
        public static void UpdatePlacemarkPropertiesWithFeature(MapPlacemark placemark)
        {
            if (placemark.Feature.Properties.TryGetValue("name", out var name)
                && name is string sName)
            {
                placemark.Name = sName;
            }
            else
            {
                placemark.Name = null;
            }

            if (placemark.Feature.Properties.TryGetValue("_OikL", out var layerName)
                && layerName is string sLayerName)
            {
                placemark.LayerName = sLayerName;
            }
            else
            {
                placemark.LayerName = string.Empty;
            }

            // Bindings are cleared first so that the feature alone decides them; a feature without
            // "_OikB" leaves the placemark with no bindings.
            placemark.Bindings.Clear();

            if (placemark.Feature.Properties.TryGetValue("_OikB", out var bindingsObject))
            {
                // Each parsed DTO is mapped to an entity; a "_OikB" value that is not a JArray
                // yields an empty list and so no bindings.
                placemark.Bindings.AddRange(ParseBindingsFromFeature(bindingsObject).Select(dto => dto.MapToEntity()));
            }
        }

        public static List<MapPlacemarkBindingDto> ParseBindingsString(string bindingsString)
        {
            return JsonConvert.DeserializeObject<List<MapPlacemarkBindingDto>>(bindingsString)!;
        }

        public static List<MapPlacemarkBindingDto> ParseBindingsFromFeature(object bindingsObject)
        {
            // Json.NET gives an array held in an object-typed property as a JArray, which is the
            // only shape converted here.
            if (bindingsObject is JArray bindingsArray)
            {
                return bindingsArray.ToObject<List<MapPlacemarkBindingDto>>()!;
            }

            return new List<MapPlacemarkBindingDto>();
        }

        public static void UpdatePlacemarkFeatureWithProperties(MapPlacemark placemark)
        {
            // The id is always written, so the serialized feature always carries the placemark's
            // Guid as "_OikId".
            placemark.Feature.Properties["_OikId"] = placemark.Id;

            if (!string.IsNullOrEmpty(placemark.Name))
            {
                placemark.Feature.Properties["name"] = placemark.Name;
            }

            if (!string.IsNullOrEmpty(placemark.LayerName))
            {
                placemark.Feature.Properties["_OikL"] = placemark.LayerName;
            }

            if (placemark.Bindings.Count > 0)
            {
                // The value is an unevaluated Select over Bindings, so it is enumerated when the
                // feature is serialized and is written as a JSON array.
                placemark.Feature.Properties["_OikB"] = placemark.Bindings.Select(b => b.MapToDto())!;
            }
            else
            {
                // With no bindings the key is removed, so an empty list never appears in the
                // feature.
                placemark.Feature.Properties.Remove("_OikB");
            }
        }

        public static string SerializePlacemarkFeature(MapPlacemark placemark) => SerializeFeature(placemark.Feature);

        public static string SerializeFeature(Feature feature) => JsonConvert.SerializeObject(feature);

        public static Feature DeserializeFeature(string text) => JsonConvert.DeserializeObject<Feature>(text)!;

        /// <summary>
        /// Succeeds only for a string value; a missing key or a non-string value, such as a Guid
        /// object, gives false and an empty string.
        /// </summary>
        public static bool TryFindPropertyValue(Feature feature, string name, out string value)
        {
            if (feature.Properties.TryGetValue(name, out var nameObj)
                && nameObj is string s)
            {
                value = s;
                return true;
            }

            value = string.Empty;
            return false;
        }

        /// <summary>
        /// The id counts only when "_OikId" is a string that parses as a Guid; otherwise oikId is
        /// Guid.Empty.
        /// </summary>
        public static bool TryFindOikId(Feature feature, out Guid oikId)
        {
            if (TryFindPropertyValue(feature, "_OikId", out var id)
                && Guid.TryParse(id, out var idGuid))
            {
                oikId = idGuid;
                return true;
            }

            oikId = Guid.Empty;
            return false;
        }

        /// <summary>
        /// Overload for a raw property value, used by the KML import where the id arrives as
        /// ExtendedData text.
        /// </summary>
        public static bool TryFindOikId(object idObject, out Guid oikId)
        {
            oikId = Guid.Empty;

            if (idObject is string id
                && Guid.TryParse(id, out var idGuid))
            {
                oikId = idGuid;
                return true;
            }

            return false;
        }
    }
