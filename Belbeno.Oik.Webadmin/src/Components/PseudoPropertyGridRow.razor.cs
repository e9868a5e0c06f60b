/*
 * Parameters for a grid-style row that shows a parameter name beside any child content.
 */
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Webadmin.Components;

public partial class PseudoPropertyGridRow
{
    [Parameter]
    public string ParameterName { get; set; } = string.Empty;

    [Parameter]
    public RenderFragment? ChildContent { get; set; } = null;
}
