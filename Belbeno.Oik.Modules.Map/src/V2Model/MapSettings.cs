/*
 * Map configuration whose values are set once through init accessors. MapToMapSettings builds it
 * from AppSettingsDto by copying each Map-prefixed setting one to one, with no checks. Geocoding
 * availability is derived, so a null or empty URL format switches that feature off.
 */
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;

namespace Belbeno.Oik.Modules.Map.V2Model;

    public class MapSettings
    {
        public string? TileUrlFormat { get; init; }
        public int MinZoomLevel { get; init; }
        public int MaxZoomLevel { get; init; }
        public string? GeocodeUrlFormat { get; init; }
        public string? ReverseGeocodeUrlFormat { get; init; }
        public bool KeepZoomWhenFocusing { get; init; }
        public bool UseClustering { get; init; }
        public int ClusteringMaxZoomLevel { get; init; }
        public SettingsMapLayersOrder LayersOrder { get; init; }
        public bool UseLineAreaToHighlight { get; init; }
        public SettingsMapCopyright? Copyright { get; init; }
        public bool IsGeocodeAvailable => !string.IsNullOrEmpty(GeocodeUrlFormat);
        public bool IsReverseGeocodeAvailable => !string.IsNullOrEmpty(ReverseGeocodeUrlFormat);
    }

    internal static class MapSettingsMapperExtensions
    {
        /// <summary>
        /// Values pass through unchanged, so a MinZoomLevel above MaxZoomLevel, or a null tile
        /// format, reaches the map as it is.
        /// </summary>
        public static MapSettings MapToMapSettings(this AppSettingsDto appSettings)
        {
            return new MapSettings()
            {
                TileUrlFormat = appSettings.MapTileUrlFormat,
                MinZoomLevel = appSettings.MapMinZoomLevel,
                MaxZoomLevel = appSettings.MapMaxZoomLevel,
                GeocodeUrlFormat = appSettings.MapGeocodeUrlFormat,
                ReverseGeocodeUrlFormat = appSettings.MapReverseGeocodeUrlFormat,
                KeepZoomWhenFocusing = appSettings.MapKeepZoomWhenFocusing,
                UseClustering = appSettings.MapUseClustering,
                ClusteringMaxZoomLevel = appSettings.MapClusteringMaxZoomLevel,
                LayersOrder = appSettings.MapLayersOrder,
                UseLineAreaToHighlight = appSettings.MapUseLineAreaToHighlight,
                Copyright = appSettings.MapCopyright
            };
        }
    }
