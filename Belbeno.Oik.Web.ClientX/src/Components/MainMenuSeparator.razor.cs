/*
 * Draws a thin top border in the header hover colour, which the main menu uses to split its groups
 * of links.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Belbeno.Oik.Web.ClientX.Components;

[Authorize]
public class MainMenuSeparator : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<div class=\"pt-px mt-px border-t border-header-hover-bg\"></div>");
    }
}
