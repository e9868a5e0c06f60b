/*
 * Renders the sidebar list of TS groupings as a `ul`, one `li` per entry in Lists. The entry whose
 * Id equals SelectedListId is shown as bold plain text, and every other entry is a NavLink to
 * /tm-tag-list/{Id}. If Lists is empty, only the empty `ul` is rendered.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace Belbeno.Oik.Web.ClientX.Pages.TmTagList;
 
/// <summary>
/// Компонент боковой панели со списком ТС-группировок
/// </summary>
[Authorize]
public class TmTagLists : ComponentBase
{
    /// <summary>
    /// Выделенная ТС-группировка
    /// </summary>
    [Parameter, EditorRequired]
    public Guid? SelectedListId { get; set; }

    /// <summary>
    /// Список ТС-группировок
    /// </summary>
    [Parameter, EditorRequired]
    public List<Models.Tm.TmTagList> Lists { get; set; } = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "ul");
        builder.AddAttribute(1, "class", "space-y-2 min-w-[200px]");
        // Every item reuses the same sequence numbers. Only the branch taken for an item decides
        // whether a span or a NavLink is emitted.
        foreach (var list in Lists)
        {
            builder.OpenElement(2, "li");
            // The Guid is compared with a Guid?, so a null SelectedListId matches nothing and
            // every entry is rendered as a link.
            if (list.Id == SelectedListId)
            {
                builder.OpenElement(3, "span");
                builder.AddAttribute(4, "class", "font-bold");
                builder.AddContent(5, list.Name);
                builder.CloseElement();
            }
            else
            {
                builder.OpenComponent<NavLink>(6);
                builder.AddComponentParameter(7, "href", $"/tm-tag-list/{list.Id}");
                // The link text is passed as a ChildContent fragment, which the NavLink renders
                // inside its anchor.
                builder.AddAttribute(8, "ChildContent", (RenderFragment)(link => link.AddContent(9, list.Name)));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
