/*
 * Supplies the map control with per-item scale, hotspot, location, z-index and zoom range. Point
 * atoms answer from their own settings and their owner's location. Shape data is traced back to
 * its MapShapeAtom through the AtomRef value that MapItemsReader stores in ExtendedData.
 */
using System.Windows;
using Belbeno.Oik.Modules.Map.DataServices;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Map;

namespace Belbeno.Oik.Modules.Map.Documents.Map
{
    public class MapItemPropertyAccessor : IMapPropertyAccessor
    {
        /// <inheritdoc />
        public double GetDouble(object item, DataMember dataMember)
        {
            // Scale values are given only for point atoms scaled by element transform; every other
            // item and data member gets NaN.
            if (item is MapPointAtom point && point.ScaleMethod == ScaleMethod.ElementTransform)
            {
                switch (dataMember)
                {
                    case DataMember.MinScale:
                        return point.MinScale;

                    case DataMember.MaxScale:
                        return point.MaxScale;

                    case DataMember.BaseZoomLevel:
                        return point.BaseZoomLevel;
                }
            }

            return double.NaN;
        }

        /// <inheritdoc />
        public HotSpot GetHotspot(object item)
        {
            if (item is MapPointAtom point)
            {
                // Only centre-aligned points choose by vertical alignment. Any other horizontal
                // alignment, or a vertical alignment such as Stretch, falls back to centre-bottom.
                if (point.HorizontalAlignment == HorizontalAlignment.Center)
                    switch (point.VerticalAlignment)
                    {
                        case VerticalAlignment.Bottom:
                            return InitialModule.Instance.CenterBottomHotSpot;

                        case VerticalAlignment.Top:
                            return InitialModule.Instance.CenterTopHotSpot;

                        case VerticalAlignment.Center:
                            return InitialModule.Instance.CenterCenterHotSpot;
                    }

                return InitialModule.Instance.CenterBottomHotSpot;
            }

            return null;
        }

        /// <inheritdoc />
        public Location GetLocation(object item)
        {
            var location = Location.Empty;
            // Point atoms take the location of their owning entity; other items get
            // Location.Empty.
            if (item is MapPointAtom point) location = point.Owner.Location;

            return location;
        }

        /// <inheritdoc />
        public int GetZIndex(object item)
        {
            var atom = item as MapAtom;
            if (atom == null)
            {
                // Shape data carries its atom in ExtendedData under the AtomRef field name. Items
                // matching neither case get int.MinValue.
                if (item is MapShapeData sd) atom = (MapShapeAtom) sd.ExtendedData.GetValue(GeometryTransferItem.AtomRefFieldName());
            }

            return atom?.ZIndex ?? int.MinValue;
        }

        /// <inheritdoc />
        public ZoomRange GetZoomRange(object item)
        {
            var atom = item as MapAtom;
            if (atom == null)
            {
                if (item is MapShapeData sd) atom = (MapShapeAtom) sd.ExtendedData.GetValue(GeometryTransferItem.AtomRefFieldName());
            }

            return atom?.ZoomRange ?? ZoomRange.Empty;
        }
    }
}
