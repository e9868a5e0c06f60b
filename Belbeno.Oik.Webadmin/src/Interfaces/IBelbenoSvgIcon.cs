using Telerik.SvgIcons;

namespace Belbeno.Oik.Webadmin.Interfaces;

/// <summary>
/// An icon of the web admin's own set (embedded SVG resources).
/// </summary>
public interface IBelbenoSvgIcon : ISvgIcon
{
    new string Name { get; }
    new string Content { get; }
    new string ViewBox { get; }
    string Width { get; }
    string Height { get; }
}
