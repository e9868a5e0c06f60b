/*
 * Holds the GeoJSON property keys the map model reads and writes, plus two color palettes of 14
 * entries each that pair by index.
 */
using System.Windows.Media;

namespace Belbeno.Oik.Modules.Map.V2Model
{
    public static class MapDefs
    {
        /// <summary>
        /// MapGeocodeResult looks up a feature's display name under this key.
        /// </summary>
        public const string PropertyName = "name";
        public const string PropertyOikId = "_OikId";
        public const string PropertyOikBindings = "_OikB";
        public const string PropertyOikProperties = "_OikP";
        public const string PropertyOikLayer = "_OikL";

        /// <summary>
        /// Base palette. Entry 2, (0, 93, 93), is also the default Color of a new
        /// MapDynamicPlacemark.
        /// </summary>
        public static readonly Color[] Colors =
        {
            Color.FromRgb(105, 41, 196),
            Color.FromRgb(17, 146, 232),
            Color.FromRgb(0, 93, 93),
            Color.FromRgb(159, 24, 83),
            Color.FromRgb(250, 77, 86),
            Color.FromRgb(87, 4, 8),
            Color.FromRgb(25, 128, 56),
            Color.FromRgb(0, 45, 156),
            Color.FromRgb(238, 83, 139),
            Color.FromRgb(178, 134, 0),
            Color.FromRgb(0, 157, 154),
            Color.FromRgb(1, 39, 73),
            Color.FromRgb(138, 56, 0),
            Color.FromRgb(165, 110, 255)
        };

        /// <summary>
        /// Hover counterpart of the Colors entry at the same index, with each channel equal or
        /// higher, so entry 0 (105, 41, 196) brightens to (145, 91, 220). Keep both arrays the same
        /// length and order when editing either one.
        /// </summary>
        public static readonly Color[] HoverColors =
        {
            Color.FromRgb(145, 91, 220),
            Color.FromRgb(84, 179, 242),
            Color.FromRgb(0, 168, 168),
            Color.FromRgb(223, 38, 118),
            Color.FromRgb(252, 126, 132),
            Color.FromRgb(161, 8, 16),
            Color.FromRgb(38, 192, 84),
            Color.FromRgb(0, 66, 235),
            Color.FromRgb(243, 130, 171),
            Color.FromRgb(230, 172, 0),
            Color.FromRgb(0, 209, 206),
            Color.FromRgb(2, 81, 151),
            Color.FromRgb(214, 86, 0),
            Color.FromRgb(198, 163, 255)
        };
    }
}
