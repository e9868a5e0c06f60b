namespace Belbeno.Oik.Web.ClientX.Pages.Maps;

/// <summary>A marker the map's marker layer draws at its place.</summary>
public class MarkerModel
{
    public double[] LatLng { get; set; } = [];
    public string Title { get; set; } = string.Empty;
}

/// <summary>A bubble the map's bubble layer draws at its place, sized by its value.</summary>
public class BubbleModel
{
    public double[] LatLng { get; set; } = [];
    public double Value { get; set; }
}
