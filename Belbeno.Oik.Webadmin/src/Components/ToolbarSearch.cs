/*
 * Renders an expanding search box whose text is owned by the parent. Every keystroke is pushed
 * straight out through ValueChanged, and the box redraws from the Value passed back in. Enter
 * blurs the box and raises SearchStarted. The clear button sends an empty value and then raises
 * SearchStarted. Whether Value is empty drives the visual states: the collapsed width, the dots
 * icon, the input's visibility and the clear button.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;

namespace Belbeno.Oik.Webadmin.Components;

public class ToolbarSearch : ComponentBase
{
    [Parameter] [EditorRequired]
    public string Value { get; set; } = string.Empty;

    [Parameter]
    public EventCallback<string> ValueChanged { get; set; }

    [Parameter]
    public EventCallback SearchStarted { get; set; }

    /// <summary>
    /// Captures any attributes the parent passes that have no matching parameter; only the "class"
    /// entry is read, through ExtraClasses.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    [Inject]
    public IJsInterop JsInterop { get; set; } = null!;

    private string ExtraClasses
    {
        get
        {
            // The ?? false covers a null dictionary, so with no extra attributes the getter
            // returns an empty string instead of throwing.
            if (AdditionalAttributes?.TryGetValue("class", out var val) ?? false)
            {
                return val.ToString() ?? string.Empty;
            }
            return string.Empty;
        }
    }

    private async Task OnKeyPress(KeyboardEventArgs args)
    {
        // Code names the physical key, so main and keypad Enter both trigger; other keys fall
        // through to normal typing.
        if (args.Code is not ("Enter" or "NumpadEnter")) return;
        // Removing focus before the search drops the focus-based styles, so an empty box shrinks
        // back to its narrow width.
        await JsInterop.Blur();
        await SearchStarted.InvokeAsync();
    }

    private async Task OnInput(ChangeEventArgs args)
    {
        // Non-string payloads are ignored; there is no buffering, so the parent sees each change
        // as it is typed.
        if (args.Value is not string strVal) return;
        await ValueChanged.InvokeAsync(strVal);
    }

    private async Task OnClear()
    {
        // The empty value is awaited before SearchStarted, so the parent already holds an empty
        // string when it is told to search.
        await ValueChanged.InvokeAsync(string.Empty);
        await SearchStarted.InvokeAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // For example, Value "" gives a 50px box that widens to 150px on hover or focus, while any
        // text pins it at 150px and shows the clear button.
        var isEmpty = string.IsNullOrEmpty(Value);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", ExtraClasses);

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class",
            "flex h-8 pl-3 relative\n" +
            "              " + (isEmpty ? "w-[50px] hover:w-[150px] has-[:focus]:w-[150px]" : "w-[150px]") + " \n" +
            "              bg-button-color has-[:focus]:bg-button-flat-pressed-color hover:bg-button-flat-hover-color \n" +
            "              transition-width duration-300\n" +
            "              rounded text-text-color group");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "flex justify-center items-center h-full mr-2");
        builder.OpenComponent<BelbenoSvgIcon>(6);
        builder.AddComponentParameter(7, "class", "fill-svg-fill h-4 w-4");
        builder.AddComponentParameter(8, "Icon", BelbenoSvgIcons.Search);
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(9, "\n    \n    ");

        builder.OpenElement(10, "div");
        // The dots marker shows only while the box is empty and neither hovered nor focused,
        // filling the narrow collapsed state.
        builder.AddAttribute(11, "class",
            "flex justify-center items-center h-full  group-hover:collapse group-has-[:focus]:collapse\n" +
            "                " + (isEmpty ? "visible group-hover:collapse group-has-[:focus]:collapse" : "collapse"));
        builder.OpenComponent<BelbenoSvgIcon>(12);
        builder.AddComponentParameter(13, "class", "fill-svg-fill h-3 w-0.5");
        builder.AddComponentParameter(14, "Icon", BelbenoSvgIcons.VerticalDots);
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(15, "\n\n    ");

        builder.OpenElement(16, "input");
        builder.AddAttribute(17, "type", "text");
        builder.AddAttribute(18, "value", Value);
        builder.AddAttribute(19, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));
        builder.AddAttribute(20, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyPress));
        // When empty, the input is collapsed until hover or focus; with text it stays visible so
        // the query can be read.
        builder.AddAttribute(21, "class",
            "bg-transparent outline-none w-20 h-full \n" +
            "                  " + (isEmpty ? "collapse group-hover:visible focus:visible" : "visible"));
        builder.CloseElement();

        builder.AddMarkupContent(22, "\n    \n    ");

        builder.OpenElement(23, "button");
        // Placed absolutely at the right edge over the input, and collapsed while there is nothing
        // to clear.
        builder.AddAttribute(24, "class",
            "absolute right-3 flex justify-center items-center h-full group/clear\n" +
            "                " + (isEmpty ? "collapse" : "visible"));
        builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClear));
        builder.OpenComponent<BelbenoSvgIcon>(26);
        builder.AddComponentParameter(27, "class",
            "fill-svg-fill h-[10px] w-[10px] \n" +
            "                           group-hover/clear:rotate-90\n" +
            "                           group-active/clear:rotate-[-90deg]  \n" +
            "                           transition-transform duration-300");
        builder.AddComponentParameter(28, "Icon", BelbenoSvgIcons.X);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }
}
