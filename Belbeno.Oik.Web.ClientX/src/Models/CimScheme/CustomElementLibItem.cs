namespace Belbeno.Oik.Web.ClientX.Models.CimScheme;

/// <summary>
/// An element of the scheme's custom element library: its size and its SVG path for the on and
/// the off state.
/// </summary>
public class CustomElementLibItem
{
    public Guid Id { get; }
    public int Width { get; }
    public int Height { get; }
    public string GeometryOn { get; }
    public string GeometryOff { get; }

    public CustomElementLibItem(Guid id, int width, int height, string geometryOn, string geometryOff)
    {
        Id = id;
        Width = width;
        Height = height;
        GeometryOn = geometryOn;
        GeometryOff = geometryOff;
    }
}
