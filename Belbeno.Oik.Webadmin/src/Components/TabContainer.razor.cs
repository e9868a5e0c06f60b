/*
 * Holds only the child content rendered inside the tab container.
 */
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Webadmin.Components;

public partial class TabContainer : ComponentBase
{
    [Parameter]
    public RenderFragment? ChildContent { get; set; }
}
