using Belbeno.Oik.Webadmin.Interfaces;

namespace Belbeno.Oik.Webadmin.Models.PropertyGrid;

/// <summary>
/// Basic <see cref="PropertyGrid"/> flat menu changed arguments.
/// </summary>
public class DynamicPropertyGridMenuClickArgs : ButtonFlatMenuClickedArgs
{
    /// <summary>
    /// The grid row whose menu was clicked.
    /// </summary>
    public IPropertyGridProperty Property { get; init; }
}
