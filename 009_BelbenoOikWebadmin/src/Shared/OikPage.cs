namespace Belbeno.Oik.Webadmin.Shared;

/// <summary>
/// Marker base for pages and page panes hosted in the main layout; adds nothing to OikComponent.
/// </summary>
public abstract class OikPage : OikComponent;
