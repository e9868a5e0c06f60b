/*
 * Renders a floating tooltip that describes one scheme element, then hands its placement to a
 * JavaScript interop call. BuildRenderTree writes directly to the RenderTreeBuilder. When Element
 * is null it emits nothing. Otherwise it emits one outer div holding a row for each piece of data
 * the element carries: object name, main tag value with its change time, click and hyperlink
 * targets, technical parameters and placards. After each render, OnAfterRender passes the same Id,
 * together with X and Y, to IJsInterop.EnsureCanvasTooltipPosition.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Belbeno.Oik.Web.ClientX.Components;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models.Scheme;
using Belbeno.Oik.Web.ClientX.Models.Tm;

namespace Belbeno.Oik.Web.ClientX.Pages.Scheme;

/// <summary>
/// Диалог с информацией об элементе на схеме 
/// </summary>
[Authorize]
public class SchemeTooltipDialog : ComponentBase
{
    /// <summary>
    /// Элемент, на котором нужно показать tooltip
    /// </summary>
    [Parameter, EditorRequired]
    public Element Element { get; set; }

    /// <summary>
    /// Позиция X на экране, на которой нужно показать
    /// </summary>
    [Parameter, EditorRequired]
    public float X { get; set; }
    
    /// <summary>
    /// Позиция Y на экране, до точки элемента
    /// </summary>
    [Parameter, EditorRequired]
    public float Y { get; set; }

    /// <summary>
    /// Идентификатор дилога, чтобы не было конфликтов при отрисовке диалогов
    /// </summary>
    [Parameter, EditorRequired]
    public string Id { get; set; } = string.Empty;
    
    /// <summary>
    /// Supplied by dependency injection and used only in OnAfterRender, which runs after the markup
    /// has reached the DOM.
    /// </summary>
    [Inject]
    private IJsInterop JsInterop { get; set; }
    
    /// <summary>
    /// Sequence numbers belong to source positions, not to emitted nodes, so the loops below reuse
    /// the same numbers on every pass. The renderer matches updates by these numbers, so
    /// renumbering or reordering calls changes how diffs line up.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // EditorRequired only produces a design-time warning, so a null Element is still possible
        // and yields no markup at all.
        if (this.Element == null)
            return;

        __builder.OpenElement(0, "div");
        // Prefixing Id keeps several tooltip dialogs on one page from sharing a DOM id. The same
        // Id goes to the interop call, so the two must stay in step.
        __builder.AddAttribute(1, "id", "canvas-tooltip-" + this.Id);
        // The box starts fixed and hidden by CSS class. Its position is set only by the interop
        // call made after rendering.
        __builder.AddAttribute(2, "class", "fixed bg-popup-bg shadow-xl invisible");
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "mx-2 divide-y *:py-2 text-xs");
        // The name row appears only when the object exists and its name is non-empty.
        if (this.Element.Tob != null && !string.IsNullOrEmpty(this.Element.Tob.Name))
        {
            __builder.OpenElement(5, "div");
            __builder.AddContent(6, this.Element.Tob.Name);
            __builder.CloseElement();
        }

        if (this.Element.MainTmTag != null)
        {
            __builder.OpenElement(7, "div");
            __builder.AddAttribute(8, "class", "space-y-1");
            __builder.OpenElement(9, "div");
            __builder.AddContent(10, this.Element.MainTmTag.Name);
            __builder.CloseElement();
            __builder.AddMarkupContent(11, "\r\n        ");
            __builder.OpenElement(12, "div");
            __builder.AddAttribute(13, "class", "flex justify-between space-x-4");
            __builder.OpenElement(14, "div");
            __builder.AddContent(15, this.Element.MainTmTag.ValueToDisplay);
            __builder.CloseElement();
            __builder.AddMarkupContent(16, "\r\n          ");
            __builder.OpenElement(17, "div");
            __builder.OpenComponent<SecondaryText>(18);
            // The change time is computed inside SecondaryText's child content, so it is evaluated
            // whenever that fragment renders.
            __builder.AddAttribute(19, "ChildContent", (RenderFragment)(__builder2 =>
            {
                RenderTreeBuilder __builder3 = __builder2;
                int num = 20;
                DateTime? changeTime;
                string content;
                // A missing ChangeTime gives null content and an empty caption. Otherwise fields
                // are zero-padded with a 24-hour clock, so 9:05:07 on day 3 of month 7 shows as
                // 03.07.<year> 09:05:07.
                if (!this.Element.MainTmTag.ChangeTime.HasValue)
                {
                    content = null;
                }
                else
                {
                    changeTime = this.Element.MainTmTag.ChangeTime;
                    content = changeTime.Value.ToString("dd.MM.yyyy HH:mm:ss");
                }

                __builder3.AddContent(num, content);
            }));
            __builder.CloseComponent();
            // These close, in order, the time column, the value row and the main tag group. Each
            // Open needs exactly one Close, or every later node nests one level off.
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }

        // The three binding rows share one layout: a fixed caption on the left and the bound
        // target's Name on the right.
        if (this.Element.DocumentForClickBinding != null)
        {
            __builder.OpenElement(21, "div");
            __builder.AddAttribute(22, "class", "flex justify-between space-x-4");
            __builder.OpenElement(23, "div");
            __builder.OpenComponent<SecondaryText>(24);
            __builder.AddAttribute(25, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.AddMarkupContent(26, "Переход на");
            }));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(27, "\r\n        ");
            __builder.OpenElement(28, "div");
            __builder.AddContent(29, this.Element.DocumentForClickBinding.Name);
            __builder.CloseElement();
            __builder.CloseElement();
        }

        if (this.Element.ScriptForClickBinding != null)
        {
            __builder.OpenElement(30, "div");
            __builder.AddAttribute(31, "class", "flex justify-between space-x-4");
            __builder.OpenElement(32, "div");
            __builder.OpenComponent<SecondaryText>(33);
            __builder.AddAttribute(34, "ChildContent", (RenderFragment) (__builder2 =>
            {
                __builder2.AddMarkupContent(35, "Вызов функции");
            }));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(36, "\r\n        ");
            __builder.OpenElement(37, "div");
            __builder.AddContent(38, this.Element.ScriptForClickBinding.Name);
            __builder.CloseElement();
            __builder.CloseElement();
        }

        if (this.Element.HyperlinkBinding != null)
        {
            __builder.OpenElement(39, "div");
            __builder.AddAttribute(40, "class", "flex justify-between space-x-4");
            __builder.OpenElement(41, "div");
            __builder.OpenComponent<SecondaryText>(42);
            __builder.AddAttribute(43, "ChildContent", (RenderFragment) (__builder2 =>
            {
                __builder2.AddMarkupContent(44, "Переход на элемент");
            }));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(45, "\r\n        ");
            __builder.OpenElement(46, "div");
            __builder.AddContent(47, this.Element.HyperlinkBinding.Name);
            __builder.CloseElement();
            __builder.CloseElement();
        }

        // Adds one name and value row per technical parameter binding; an empty collection adds
        // none.
        foreach (TobBinding techParamBinding in this.Element.TechParamBindings)
        {
            __builder.OpenElement(48, "div");
            __builder.AddAttribute(49, "class", "flex justify-between space-x-4");
            __builder.OpenElement(50, "div");
            __builder.AddContent(51, techParamBinding.Name);
            __builder.CloseElement();
            __builder.AddMarkupContent(52, "\r\n        ");
            __builder.OpenElement(53, "div");
            __builder.AddContent(54, techParamBinding.Value);
            __builder.CloseElement();
            __builder.CloseElement();
        }

        foreach (TmPlacard tmPlacard in this.Element.Placards.Select(pl => pl.Placard))
        {
            __builder.OpenElement(55, "div");
            __builder.AddAttribute(56, "class", "flex justify-between space-x-4");
            __builder.OpenElement(57, "div");
            // The icon is inserted as raw markup through MarkupString rather than as escaped text.
            // A placard without a Type gets an empty icon cell.
            __builder.AddContent(58, (MarkupString) (tmPlacard.Type?.SvgIcon ?? string.Empty));
            __builder.CloseElement();
            __builder.AddMarkupContent(59, "\r\n        ");
            __builder.OpenElement(60, "div");
            __builder.AddAttribute(61, "class", "space-y-1");
            __builder.OpenElement(62, "div");
            __builder.AddContent(63, tmPlacard.Index);
            __builder.CloseElement();
            __builder.AddMarkupContent(64, "\r\n          ");
            __builder.OpenElement(65, "div");
            __builder.AddContent(66, tmPlacard.Comment);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }

        // Closes the content div and then the outer tooltip div.
        __builder.CloseElement();
        __builder.CloseElement();
    }

    /// <summary>
    /// Runs after every render, not just the first, so the tooltip is placed again whenever new X
    /// or Y values cause a re-render.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        JsInterop.EnsureCanvasTooltipPosition(Id, X ,Y);
    }
}
