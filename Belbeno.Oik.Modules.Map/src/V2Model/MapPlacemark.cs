/*
 * Holds a placemark without change notification, tying a GeoJSON Feature to its drawn shape and
 * label, its layer and a list of bindings.
 */
#region

using System;
using System.Collections.Generic;
using Caliburn.Micro;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using Belbeno.Oik.Modules.Map.Util;
using Belbeno.Oik.Tm.Interfaces;
using Telerik.Windows.Controls.Map;

#endregion

namespace Belbeno.Oik.Modules.Map.V2Model
{
    public class MapPlacemark
    {
        #region Properties

        public List<MapPlacemarkBinding> Bindings { get; } = new List<MapPlacemarkBinding>();

        public Guid Id { get; set; }

        public String Name { get; set; }

        public Feature Feature { get; set; }

        public MapShapeData VisualPlacemark { get; set; }

        public MapPlacemarkLabel VisualLabel { get; set; }

        public String LayerName { get; set; } = String.Empty;

        public MapLayer Layer { get; set; }

        #endregion

        #region Static

        public static MapPlacemark CreateFromFeature(Feature feature)
        {
            // Reuses the id stored in the feature when MapGeoJsonUtil finds one and otherwise
            // assigns a new Guid, so a feature without an id gets a different one on each call.
            if (!MapGeoJsonUtil.TryFindOikId(feature, out Guid id))
                id = Guid.NewGuid();

            MapPlacemark result = new MapPlacemark
            {
                Id = id,
                Feature = feature
            };
            // Called after Id and Feature are set, so it works on the filled placemark.
            MapGeoJsonUtil.UpdatePlacemarkPropertiesWithFeature(result);

            return result;
        }

        #endregion
    }
}
