/*
 * Answers map-control queries about a displayed item: its scale limits, hotspot, location, z-order
 * and zoom range. Point atoms, service points and anchor points are recognised by type. Shape data
 * is traced back to its owning MapShapeEntity through the "Entity" value that MapShapeEntity
 * stores in ExtendedData when it assigns the data. Items that match no case get neutral defaults:
 * NaN, the left-top hotspot, Location.Empty, zero or ZoomRange.Empty.
 */
using Belbeno.Oik.Modules.Map.DataServices;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Map;

namespace Belbeno.Oik.Modules.Map.Documents.Common;

public class MapItemPropertyAccessor : IMapPropertyAccessor
    {
        public double GetDouble(object item, DataMember dataMember)
        {
            // Values come back only for point atoms scaled by ElementTransform and only for the
            // three listed members. Any other item or member gives NaN.
            if (item is MapPointAtom mAtom && mAtom.ScaleMethod == ScaleMethod.ElementTransform)
                switch (dataMember)
                    {
                    case DataMember.MaxScale:
                        return mAtom.MaxScale;
                    case DataMember.MinScale:
                        return mAtom.MinScale;
                    case DataMember.BaseZoomLevel:
                        return mAtom.BaseZoomLevel;
                    }
            return double.NaN;
        }

        public HotSpot GetHotspot(object item)
        {
        if (item is MapPointAtom mAtom)
            {
            // Only horizontally centred point atoms pick a centre hotspot from their vertical
            // alignment. Any other alignment falls through, so it ends at the left-top hotspot.
            if (mAtom.HorizontalAlignment == System.Windows.HorizontalAlignment.Center)
                {
                switch (mAtom.VerticalAlignment)
                    {
                    case System.Windows.VerticalAlignment.Bottom:
                        return InitialModule.Instance.CenterBottomHotSpot;
                    case System.Windows.VerticalAlignment.Top:
                        return InitialModule.Instance.CenterTopHotSpot;
                    case System.Windows.VerticalAlignment.Center:
                        return InitialModule.Instance.CenterCenterHotSpot;
                    }
                }
            }
        if (item is ServicePoint || item is AnchorPoint)
            return InitialModule.Instance.CenterCenterHotSpot;
            
        return InitialModule.Instance.LeftTopHotSpot;
        }

        public Location GetLocation(object item)
        {
            var location = Location.Empty;
            // A point atom has no location of its own and reports its owning entity's location.
            if (item is MapPointAtom aItem)
                location = aItem.Owner.Location;
            else
                {
                if (item is ServicePoint servPointItem)
                    location = servPointItem.Location;
                else
                    {
                    if (item is AnchorPoint anchorPointItem)
                        location = anchorPointItem.Location;
                    }
                }
                return location;
        }

    public int GetZIndex(object item)
        {
        MapAtom atom = null;
        MapEntity entity = null;
        if (item is MapAtom atItem)
            atom = atItem;
        else
            {
            if (item is MapShapeData dItem)
                entity = (MapEntity)dItem.ExtendedData?.GetValue(MapShapeEntity.ExtendedDataEntityFieldName);
            else
                {
                // Service points rank above anchor points (int.MaxValue - 1), and both rank above
                // every ordinary item.
                if (item is ServicePoint)
                    return int.MaxValue;
                if (item is AnchorPoint)
                    return int.MaxValue - 1;
                }
            }
        // Atom first, then shape entity. An item that is neither gets 0.
        return atom?.ZIndex ?? entity?.ZIndex ?? 0;
        }

    public ZoomRange GetZoomRange(object item)
        {
        MapAtom atom = null;
        MapEntity entity = null;
        if (item is MapAtom atItem)
            atom = atItem;
        else
            {
            if (item is MapShapeData dItem)
                entity = (MapEntity)dItem.ExtendedData?.GetValue(MapShapeEntity.ExtendedDataEntityFieldName);
            }
        // Same lookup order as GetZIndex. Unknown items fall back to ZoomRange.Empty.
        return atom?.ZoomRange ?? entity?.ZoomRange ?? ZoomRange.Empty;
        }

}
