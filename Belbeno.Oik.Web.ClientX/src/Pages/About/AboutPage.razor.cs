using Belbeno.Oik.Web.ClientX.Components;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.ClientX.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Belbeno.Oik.Web.ClientX.Pages.About;

/// <summary>
/// The Authorize attribute applies the app's default authorization policy to this routed page.
/// </summary>
[Microsoft.AspNetCore.Authorization.Authorize]
[Microsoft.AspNetCore.Components.Route("/about")]
public class AboutPage : OikPage
{
    /// <summary>
    /// The framework injects this before OnInitialized runs, and every row below reads from it.
    /// </summary>
    [Microsoft.AspNetCore.Components.Inject] AppInfo AppInfo { get; set; }

    /// <summary>
    /// Blazor calls this once per component instance before the first render, so the title is set
    /// before BuildRenderTree produces any content.
    /// </summary>
    protected override void OnInitialized()
    {
        SetTitleAndIcon(L.Nav_About, PageIcon.None);
    }

    /// <summary>
    /// Blazor uses the integer in each builder call as a sequence number to match frames between
    /// renders. Each one is a fixed literal, and they rise in source order across the nested
    /// fragments, so every call site keeps a constant, increasing value.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SurfaceContainer>(0);
        // The card, and inside it each row's label, are passed as RenderFragment lambdas, so each
        // gets its own builder. Every Open call in a lambda is matched by a Close in that same
        // lambda.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(container =>
        {
            container.OpenComponent<SurfaceCard>(2);
            container.AddAttribute(3, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<Headline>(4);
                card.AddAttribute(5, "ChildContent", (RenderFragment)(headline => headline.AddContent(6, AppInfo.ProductName)));
                card.CloseComponent();
                // Whitespace-only text nodes like this one sit between the blocks and render no
                // element of their own.
                card.AddMarkupContent(7, "\r\n\r\n    ");

                card.OpenElement(8, "div");
                card.AddAttribute(9, "class", "mt-4 space-y-4");

                card.OpenElement(10, "div");
                card.AddAttribute(11, "class", "space-y-1");
                card.OpenElement(12, "div");
                card.OpenComponent<SecondaryText>(13);
                card.AddAttribute(14, "ChildContent", (RenderFragment)(label => label.AddContent(15, L.About_BuildVersion)));
                card.CloseComponent();
                card.CloseElement();
                card.AddMarkupContent(16, "\r\n        ");
                card.OpenElement(17, "div");
                // Version and stage share one line, and the stage goes in a span with a left
                // margin.
                card.AddContent(18, AppInfo.Version);
                card.OpenElement(19, "span");
                card.AddAttribute(20, "class", "ml-2 text-alert-brush");
                card.AddContent(21, AppInfo.Stage.ToDisplayName());
                card.CloseElement();
                card.CloseElement();
                card.CloseElement();
                card.AddMarkupContent(22, "\r\n\r\n      ");

                card.OpenElement(23, "div");
                card.AddAttribute(24, "class", "space-y-1");
                card.OpenElement(25, "div");
                card.OpenComponent<SecondaryText>(26);
                card.AddAttribute(27, "ChildContent", (RenderFragment)(label => label.AddContent(28, L.About_BuildDateTime)));
                card.CloseComponent();
                card.CloseElement();
                card.AddMarkupContent(29, "\r\n        ");
                card.OpenElement(30, "div");
                // This custom format gives a two-digit day and month separated by literal dots,
                // then a 24-hour time. The colon becomes the current culture's time separator.
                card.AddContent(31, AppInfo.BuildDateTime.ToString("dd.MM.yyyy HH:mm"));
                card.CloseElement();
                card.CloseElement();
                card.AddMarkupContent(32, "\r\n\r\n      ");

                card.OpenElement(33, "div");
                card.AddAttribute(34, "class", "space-y-1");
                card.OpenElement(35, "div");
                card.OpenComponent<SecondaryText>(36);
                card.AddAttribute(37, "ChildContent", (RenderFragment)(label => label.AddContent(38, L.About_Support)));
                card.CloseComponent();
                card.CloseElement();
                card.AddMarkupContent(39, "\r\n        ");
                card.OpenElement(40, "div");
                card.OpenElement(41, "a");
                // The same SupportUrl is both the link target and the visible text, and target
                // _blank opens it in a new browsing context.
                card.AddAttribute(42, "href", AppInfo.SupportUrl);
                card.AddAttribute(43, "target", "_blank");
                card.AddContent(44, AppInfo.SupportUrl);
                card.CloseElement();
                card.CloseElement();
                card.CloseElement();
                card.AddMarkupContent(45, "\r\n\r\n      ");

                card.OpenElement(46, "div");
                card.AddAttribute(47, "class", "space-y-1");
                card.OpenElement(48, "div");
                card.OpenComponent<SecondaryText>(49);
                card.AddAttribute(50, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(51, "©")));
                card.CloseComponent();
                card.CloseElement();
                card.AddMarkupContent(52, "\r\n        ");
                card.OpenElement(53, "div");
                card.AddContent(54, AppInfo.Copyright);
                card.CloseElement();
                card.CloseElement();

                // This closes the div opened at sequence 8 that wraps all four rows.
                card.CloseElement();
            }));
            container.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
