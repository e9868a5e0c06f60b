/*
 * A one-way multi-binding converter that scales a point atom's FontSize by the current zoom level.
 * It does this only when the atom uses ScaleMethod.FontSize and has a BaseZoomLevel. Any clamping
 * comes from MinScale and MaxScale.
 */
using AppBaseNs.Resources;
using System;
using Telerik.Windows.Controls.Map;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using JetBrains.Annotations;
using Belbeno.Oik.Modules.Map.DataServices;

namespace Belbeno.Oik.Modules.Map.Documents.Map
{
    /// <summary>
    /// Простой конвертер значения <see cref="MapPointAtom.FontSize"/> на основе <see cref="MapPointAtom.ScaleMethod"/>
    /// и <see cref="ZoomRange"/>.
    /// </summary>
    public class ZoomLevelToFontSizeConverter : IMultiValueConverter
    {
        /// <summary>
        /// values[0] must be a boxed int zoom level and values[1] the atom. Example: FontSize 16,
        /// BaseZoomLevel 10, zoom 15 gives a scale of 1.5 and a size of 24. With MaxScale 1.2 the
        /// result is 19.2.
        /// </summary>
        public object Convert([NotNull] object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length != 2)
                return DependencyProperty.UnsetValue;
            if (!(values[1] is MapPointAtom atom))
                return DependencyProperty.UnsetValue;

            // An unboxing cast requires exactly an int, and any other boxed type throws.
            var zoomLevel = (int) values[0];
            var baseFontSize = atom.FontSize;

            if (atom.ScaleMethod == ScaleMethod.FontSize && !Double.IsNaN(atom.BaseZoomLevel))
            {
                var scale = zoomLevel/atom.BaseZoomLevel;
                if (scale > atom.MaxScale && !Double.IsNaN(atom.MaxScale))
                    scale = atom.MaxScale;
                // This is checked after the maximum, so if MinScale exceeds MaxScale the minimum
                // wins.
                if (scale < atom.MinScale && !Double.IsNaN(atom.MinScale))
                    scale = atom.MinScale;
                baseFontSize *= scale;
            }

            return baseFontSize;
        }

        public object[] ConvertBack([NotNull] object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
