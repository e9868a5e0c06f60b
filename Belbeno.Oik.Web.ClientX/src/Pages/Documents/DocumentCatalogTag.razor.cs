/*
 * Renders a document tag as a clickable chip. The chip's background depends on whether the tag is
 * automatic, and its tooltip and trailing × mark depend on IsInFilter. A click passes the tag to
 * the parent's OnClick callback, leaving the actual filter change to the parent.
 */
using Belbeno.Oik.Web.ClientX.Models.Documents;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Belbeno.Oik.Web.ClientX.Pages.Documents;

[Authorize]
public class DocumentCatalogTag : ComponentBase
{
    [Parameter, EditorRequired] public DocumentTag Tag { get; set; } = null!;

    [Parameter] public bool IsInFilter { get; set; }

    [Parameter] public EventCallback<DocumentTag> OnClick { get; set; }

    /// <summary>
    /// The tooltip names the action a click stands for: removing the tag when it is already in the
    /// filter, adding it otherwise.
    /// </summary>
    private string Tooltip => IsInFilter ? L.DocumentCatalog_RemoveTagFromFilter : L.DocumentCatalog_AddTagToFilter;

    private string FillColor => Tag.Type == DocumentTagType.Auto ? "bg-auto-tag-bg" : "bg-tag-bg";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "p-1 rounded cursor-pointer text-sm font-mono text-tag-fg " + FillColor);
        builder.AddAttribute(2, "title", Tooltip);
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, InvokeClick));
        builder.AddContent(4, Tag.Name);
        if (IsInFilter)
        {
            // The × only appears for tags already in the filter, marking that a click removes
            // them.
            builder.AddMarkupContent(5, "<span class=\"ml-2 text-lg leading-none text-red-500\">×</span>");
        }
        builder.CloseElement();
    }

    private void InvokeClick()
    {
        // The callback receives the tag itself rather than the mouse event.
        OnClick.InvokeAsync(Tag);
    }
}
