/*
 * Imports placemarks from a KML file through SharpKml and turns each one into a GeoJSON.Net
 * Feature, then into a DTO of the same shape that the GeoJSON import produces. Point, line and
 * polygon geometry is converted, and so are the line strings inside a multi-geometry. Properties
 * come from the placemark name and its ExtendedData: known keys map to "name", "_OikL", "_OikId"
 * and "_OikB", and every other key becomes a technical-parameter binding. Ids follow the same
 * reuse-or-create rule as the GeoJSON import, and features are serialized with
 * MapGeoJsonUtil.SerializeFeature.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppBaseNs.DataServices;
using Belbeno.Oik.Modules.Map.Util;
using Belbeno.Oik.Modules.Map.V2Model;
using GeoJSON.Net.Geometry;
using SharpKml.Base;
using SharpKml.Dom;
using SharpKml.Engine;
using Point = GeoJSON.Net.Geometry.Point;
using LineString = GeoJSON.Net.Geometry.LineString;
using Polygon = GeoJSON.Net.Geometry.Polygon;
using Feature = GeoJSON.Net.Feature.Feature;

namespace Belbeno.Oik.Modules.Map.Util;

    public static class MapKmlUtil
    {
        public static List<MapPlacemarkDto> ImportFromKmlFile(string filePath)
        {
            using (var sr = File.OpenText(filePath))
            {
                var kmlFile = KmlFile.Load(sr);

                // Flatten walks the whole element tree, so placemarks nested in documents or
                // folders are included, in document order.
                var placemarks = kmlFile.Root.Flatten()
                    .OfType<SharpKml.Dom.Placemark>()
                    .Select(kmlPlacemark =>
                    {
                        // An unsupported geometry type gives null, and the feature is then built
                        // with no geometry.
                        var geometry = GetGeometryFromKml(kmlPlacemark);
                        var properties = GetPropertiesFromKml(kmlPlacemark);

                        Guid id;

                        // The id is reused only when the "_OikId" value from the file is a string
                        // that parses as a Guid.
                        if (properties.TryGetValue("_OikId", out var idObj)
                            && MapGeoJsonUtil.TryFindOikId(idObj, out var existingId))
                        {
                            id = existingId;
                        }
                        else
                        {
                            id = Guid.NewGuid();
                            properties["_OikId"] = id;
                        }

                        // The third argument is the GeoJSON feature id and is left null, so the
                        // Guid is kept only in the properties.
                        var feature = new Feature(geometry, properties, null);

                        return new MapPlacemarkDto()
                        {
                            Id = id,
                            Feature = MapGeoJsonUtil.SerializeFeature(feature)
                        };
                    });

                return placemarks.ToList();
            }
        }

        /// <summary>
        /// A polygon keeps only its outer ring, dropping any inner boundaries; a multi-geometry
        /// keeps only its line strings and gives an empty collection if it has none.
        /// </summary>
        private static IGeometryObject GetGeometryFromKml(SharpKml.Dom.Placemark kmlPlacemark)
        {
            var kmlGeometry = kmlPlacemark.Geometry;

            if (kmlGeometry is SharpKml.Dom.Point point)
            {
                return new Point(KmlCoordToPosition(point.Coordinate));
            }

            if (kmlGeometry is SharpKml.Dom.LineString lineString)
            {
                return new LineString(lineString.Coordinates.Select(KmlCoordToPosition));
            }

            if (kmlGeometry is SharpKml.Dom.Polygon polygon)
            {
                return new Polygon(new[] { new LineString(
                    polygon.OuterBoundary.LinearRing.Coordinates.Select(KmlCoordToPosition))});
            }

            if (kmlGeometry is SharpKml.Dom.MultipleGeometry multipleGeometry)
            {
                var geometries = new List<IGeometryObject>();

                foreach (SharpKml.Dom.Geometry geometry in multipleGeometry.Geometry)
                {
                    if (geometry is SharpKml.Dom.LineString ls)
                    {
                        geometries.Add(new LineString(ls.Coordinates.Select(KmlCoordToPosition)));
                    }
                }

                return new GeometryCollection(geometries);
            }

            return null;
        }

        /// <summary>
        /// The KML name is added first, and all later keys are added with TryAdd, so for each
        /// property key the first value wins: "NameObj" never overrides the name element.
        /// </summary>
        private static Dictionary<string, object> GetPropertiesFromKml(SharpKml.Dom.Placemark kmlPlacemark)
        {
            var properties = new Dictionary<string, object>();

            if (!string.IsNullOrEmpty(kmlPlacemark.Name))
            {
                properties.Add("name", kmlPlacemark.Name);
            }

            if (kmlPlacemark.ExtendedData == null)
            {
                return properties;
            }

            var oikBindings = new List<MapPlacemarkBindingDto>();

            // Local function that writes into the enclosing properties dictionary and bindings
            // list, so Data and SchemaData entries go through the same mapping.
            void HandleData(string name, string value)
            {
                switch (name)
                {
                    case "_OikId":
                        properties.TryAdd("_OikId", value);
                        return;

                    case "_OikL":
                        properties.TryAdd("_OikL", value);
                        return;

                    case "_OikB":
                        // The JSON text is parsed into DTOs at once, so malformed JSON throws and
                        // stops the whole import.
                        properties.TryAdd("_OikB", MapGeoJsonUtil.ParseBindingsString(value));
                        return;

                    // "NameObj" and "NameTypeObj" are alternate keys for the name and layer;
                    // whichever of "_OikL" and "NameTypeObj" appears first sets the layer.
                    case "NameObj":
                        properties.TryAdd("name", value);
                        return;

                    case "NameTypeObj":
                        properties.TryAdd("_OikL", value);
                        return;

                    // For example, CodeID "17" becomes a TechParam binding with the fixed display
                    // name below and the value "17".
                    case "CodeID":
                        oikBindings.Add(new MapPlacemarkBindingDto()
                        {
                            Type = MapPlacemarkBindingType.TechParam,
                            Name = "Код ОП",
                            Value = value
                        });
                        return;

                    case "NameBalance":
                        oikBindings.Add(new MapPlacemarkBindingDto()
                        {
                            Type = MapPlacemarkBindingType.TechParam,
                            Name = "Балансовая принадлежность",
                            Value = value
                        });
                        return;

                    case "NameUnit":
                        oikBindings.Add(new MapPlacemarkBindingDto()
                        {
                            Type = MapPlacemarkBindingType.TechParam,
                            Name = "Подразделение",
                            Value = value
                        });
                        return;

                    default:
                        // Any other key keeps its own name, so Voltage "10" becomes a TechParam
                        // binding named Voltage with the value "10".
                        oikBindings.Add(new MapPlacemarkBindingDto()
                        {
                            Type = MapPlacemarkBindingType.TechParam,
                            Name = name,
                            Value = value
                        });
                        return;
                }
            }

            // Loose Data entries are handled before SchemaData, so their values win when both hold
            // the same property key.
            foreach (var data in kmlPlacemark.ExtendedData.Data)
            {
                HandleData(data.Name, data.Value);
            }

            if (kmlPlacemark.ExtendedData.SchemaData.Count > 0)
            {
                // Only the first SchemaData element is read; any further ones are ignored.
                foreach (var sData in kmlPlacemark.ExtendedData.SchemaData.ElementAt(0).SimpleData)
                {
                    HandleData(sData.Name, sData.Text);
                }
            }

            // Bindings built from loose keys are added only if no "_OikB" key was set. If "_OikB"
            // is already present, it is kept and the loose-key bindings are not added.
            if (oikBindings.Count > 0)
            {
                properties.TryAdd("_OikB", oikBindings);
            }

            return properties;
        }

        /// <summary>
        /// Altitude is dropped, and named arguments keep latitude and longitude from being swapped.
        /// </summary>
        private static IPosition KmlCoordToPosition(Vector kmlCoord)
            => new Position(latitude: kmlCoord.Latitude, longitude: kmlCoord.Longitude);
    }
