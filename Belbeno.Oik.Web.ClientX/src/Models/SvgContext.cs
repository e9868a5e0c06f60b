/*
 * Document context for an SVG view, adding a position and zoom scale.
 */
namespace Belbeno.Oik.Web.ClientX.Models;

public class SvgContext : DocumentContext
{
    public float X { get; set; }
    
    public float Y { get; set; }
    
    public float Scale { get; set; }
}
