namespace Belbeno.Oik.Web.ClientX.Models;

/// <summary>Where a scheme opens: its default position and scale.</summary>
public record SchemeExtraInfo(float DefaultX, float DefaultY, float DefaultScale);
