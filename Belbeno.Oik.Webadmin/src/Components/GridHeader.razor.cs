using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Webadmin.Components;

public partial class GridHeader : ComponentBase
{
    /// <summary>
    /// Gets or sets the text that should be displayed.
    /// </summary>
    [Parameter, EditorRequired]
    public string Text { get; set; } = string.Empty;
}
