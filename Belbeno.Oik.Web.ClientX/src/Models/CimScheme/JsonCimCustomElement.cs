namespace Belbeno.Oik.Web.ClientX.Models.CimScheme;

/// <summary>
/// A custom element of the library as the server keeps it (JSON): its size and its SVG path for
/// the off and the on state.
/// </summary>
public class JsonCimCustomElement
{
    public int Width { get; set; }
    public int Height { get; set; }
    public string GeometryOff { get; set; }
    public string GeometryOn { get; set; }
}
