/*
 * Internal screen-data contracts for map shapes. They cover fill descriptors for the normal and
 * highlighted states, the zoom range and the stacking order, along with an enum naming the
 * resource role a descriptor serves.
 */
using System.Collections.Generic;


namespace Belbeno.Oik.Modules.Map.Model
{
    internal interface IShapeGeneralScreenData
    {
        AppBaseNs.Resources.ResourceDescriptor ShapeFill { get; set; }
        AppBaseNs.Resources.ResourceDescriptor HighlightShapeFill { get; set; }
        IEnumerable<AppBaseNs.Resources.ResourceDescriptorEx> RegularFillCollection { get; }
        IEnumerable<AppBaseNs.Resources.ResourceDescriptorEx> HighlightFillCollection { get; }
    }

    internal interface IZScreenData
    {
        /// <summary>
        /// Host zoom bounds are read-only here, while the item's own ZoomMin, ZoomMax and ZIndex
        /// can be set.
        /// </summary>
        int HostZoomMin { get; }
        int HostZoomMax { get; }
        int ZoomMin { get; set; }
        int ZoomMax { get; set; }
        int ZIndex { get; set; }
    }

    internal enum MapResourcePurpose
    {
        /// <summary>
        /// First member, so it is 0 and the default of an unset MapResourcePurpose.
        /// </summary>
        None,
        StrokeBrush,
        FillBrush,
        ShapeFill,
        HighlightShapeFill
    }
}
