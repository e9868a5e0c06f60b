/*
 * Renders one element's placards as a table, or a no-data note when it has none, with a button to
 * add a placard below either. Row buttons pass the clicked placard to the edit and move callbacks,
 * which the parent handles. Removal calls the placards service and then asks the parent to close
 * the dialog. Rows are keyed by placard so the diff can match them between renders, and the cell
 * and button helpers each open a region so their inner sequence numbers can start at zero.
 */
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models.Scheme;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Belbeno.Oik.Web.ClientX.Components;

/// <summary>
/// The placards on a scheme element: each with its icon, type, index, comment, time and operator,
/// to edit, move or remove; and a button to add one. Editing, moving and adding are the scheme
/// page's dialogs and modes; removing goes through the placards service.
/// </summary>
[Authorize]
public class SchemePlacardsDialog : ComponentBase
{
    /// <summary>
    /// The parent must set this. Its Placards list is read on every render, so a change there shows
    /// at the next render.
    /// </summary>
    [Parameter, EditorRequired] public Element Element { get; set; } = null!;
    [Parameter] public EventCallback OnPlacardsAddRequested { get; set; }
    [Parameter] public EventCallback<ElementPlacard> OnPlacardsEditRequested { get; set; }
    [Parameter] public EventCallback<ElementPlacard> OnPlacardsMoveRequested { get; set; }
    [Parameter] public EventCallback OnCloseRequested { get; set; }

    [Inject] private IPlacardsService PlacardsService { get; set; } = null!;

    /// <summary>
    /// The close request follows only after the removal completes; if RemovePlacard throws, the
    /// dialog stays open.
    /// </summary>
    private async Task Remove(ElementPlacard placard)
    {
        await PlacardsService.RemovePlacard(Element, placard.Placard);
        await OnCloseRequested.InvokeAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "p-4 space-y-4");

        if (Element.Placards.Count == 0)
        {
            builder.OpenElement(2, "div");
            builder.AddContent(3, L.Scheme__Placards_NoData);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(4, "table");
            builder.AddAttribute(5, "class", "w-full text-sm");
            builder.OpenElement(6, "thead");
            builder.OpenElement(7, "tr");
            // The trailing empty title heads the column of row buttons, keeping one th for each
            // td.
            foreach (var title in new[]
                     {
                         L.Scheme__Placards__Grid_Placard, L.Scheme__Placards__Grid_Comment,
                         L.Scheme__Placards__Grid_CreatedTime, L.Scheme__Placards__Grid_Username, string.Empty
                     })
            {
                builder.OpenElement(8, "th");
                builder.AddAttribute(9, "class", "text-left px-2");
                builder.AddContent(10, title);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(11, "tbody");
            foreach (var placard in Element.Placards)
            {
                builder.OpenElement(12, "tr");
                // Keying by the placard object lets the diff match each row to its placard, so
                // removing one row drops that row instead of rewriting the rows after it.
                builder.SetKey(placard);

                builder.OpenElement(13, "td");
                builder.AddAttribute(14, "class", "px-2 flex items-center space-x-2");
                builder.OpenElement(15, "span");
                builder.AddAttribute(16, "class", "inline-block w-6 h-6");
                // The icon's SVG text is inserted as raw markup; a placard with no type gets an
                // empty span.
                builder.AddMarkupContent(17, placard.Type?.SvgIcon ?? string.Empty);
                builder.CloseElement();
                builder.OpenElement(18, "span");
                // With an index the label is the type name, "№" and the number, such as "Name №3";
                // without an index it is the type name alone.
                builder.AddContent(19, placard.Placard.Index is { } index
                    ? $"{placard.Placard.TypeName} №{index}"
                    : placard.Placard.TypeName);
                builder.CloseElement();
                builder.CloseElement();

                RenderCell(builder, 20, placard.Placard.Comment);
                // Day, month, four-digit year and 24-hour time with seconds, in that order.
                RenderCell(builder, 21, placard.Placard.CreatedTime.ToString("dd.MM.yyyy HH:mm:ss"));
                RenderCell(builder, 22, placard.Placard.Operator);

                builder.OpenElement(23, "td");
                builder.AddAttribute(24, "class", "px-2 whitespace-nowrap space-x-1");
                // Each lambda captures this iteration's placard, so every row's buttons act on
                // their own placard.
                RenderButton(builder, 25, L.Scheme__Placards__Grid_Edit, () => OnPlacardsEditRequested.InvokeAsync(placard));
                RenderButton(builder, 26, L.Scheme__Placards__Grid_Move, () => OnPlacardsMoveRequested.InvokeAsync(placard));
                RenderButton(builder, 27, L.Scheme__Placards__Grid_Remove, () => Remove(placard));
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        RenderButton(builder, 28, L.Scheme__Placards_Add, () => OnPlacardsAddRequested.InvokeAsync());

        builder.CloseElement();
    }

    private static void RenderCell(RenderTreeBuilder builder, int sequence, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "td");
        builder.AddAttribute(1, "class", "px-2");
        builder.AddContent(2, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The event callback names this component as its receiver, so Blazor re-renders it once the
    /// handler's task ends.
    /// </summary>
    private void RenderButton(RenderTreeBuilder builder, int sequence, string title, Func<Task> onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "k-button k-button-solid k-rounded-md k-button-md");
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddContent(4, title);
        builder.CloseElement();
        builder.CloseRegion();
    }
}
