#nullable enable

using System.Windows.Media;
using Telerik.Windows.Controls;

namespace AppBaseNs.Resources;

/// <summary>
/// В этом разделе кистей перечислены только те кисти, которые используются совместно с
/// элементами отображения графической схемы в разных агрегатах
/// </summary>
public static class BrushDescriptors
{
    /// <summary>
    /// Each descriptor is built on first access and then reused, so every caller gets the same
    /// instance.
    /// </summary>
    public static ResourceDescriptor Transparent
        => _transparent ??= ResourceDescriptor.CreateFromBrushes(() => Brushes.Transparent);

    /// <summary>
    /// Wraps the ArKeys key rather than a fixed brush, so the actual brush comes from whichever
    /// theme dictionary is active.
    /// </summary>
    public static ResourceDescriptor SparklineStrokeBrush1
        => _sparklineStrokeBrush1 ??= ResourceDescriptor.Create(() => ArKeys.SparklineStrokeBrush1);
           
    public static ResourceDescriptor SparklineStrokeBrush2
        => _sparklineStrokeBrush2 ??= ResourceDescriptor.Create(() => ArKeys.SparklineStrokeBrush2);
              
    private static ResourceDescriptor? _transparent;
    private static ResourceDescriptor? _sparklineStrokeBrush1;
    private static ResourceDescriptor? _sparklineStrokeBrush2;
}
