/*
 * Renders a colour picker that shows the current colour in a strip and, while the pointer is over
 * it, swaps in a window of seven swatches from a fixed twenty-colour palette. The arrow buttons
 * rotate that window one colour at a time through _startIndex, wrapping at either end. Clicking a
 * swatch reports its colour through ValueChanged, but Value itself only changes when the parent
 * passes it back. The window's position is derived from Value only once, at initialisation.
 */
using Belbeno.Oik.Webadmin.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Drawing;

namespace Belbeno.Oik.Webadmin.Components;

public class PropertyGridColorPicker : ComponentBase
{
    private static readonly List<Color> Palette =
    [
        Color.Black, 
        Color.FromArgb(255, 127, 127, 127), 
        Color.FromArgb(255, 136, 0, 21), 
        Color.FromArgb(255, 237, 28, 36), 
        Color.FromArgb(255, 255, 127, 39), 
        Color.FromArgb(255, 255, 242, 0), 
        Color.FromArgb(255, 34, 177, 76), 
        Color.FromArgb(255, 0, 162, 232), 
        Color.FromArgb(255, 63, 72, 204), 
        Color.FromArgb(255, 163, 73, 164),
        Color.White,
        Color.FromArgb(255, 195, 195, 195),
        Color.FromArgb(255, 185, 122, 87),
        Color.FromArgb(255, 255, 174, 201),
        Color.FromArgb(255, 255, 201, 14),
        Color.FromArgb(255, 239, 228, 176),
        Color.FromArgb(255, 181, 230, 29),
        Color.FromArgb(255, 153, 217, 234),
        Color.FromArgb(255, 112, 146, 190),
        Color.FromArgb(255, 200, 191, 231)
    ];

    /// <summary>
    /// Palette index of the leftmost visible swatch, kept within 0..Count-1 by Step.
    /// </summary>
    private int _startIndex;

    [Parameter, EditorRequired]
    public Color Value { get; set; } = Color.Black;

    [Parameter]
    public bool Enabled { get; set; } = true;

    [Parameter]
    public EventCallback<Color> ValueChanged { get; set; }

    protected override void OnInitialized()
    {
        // Color equality also compares names, so a colour built with FromArgb does not match a
        // named entry such as Color.Black even when the ARGB values are the same. An unmatched
        // Value starts the window at index 0.
        var index = Palette.IndexOf(Value);
        _startIndex = index < 0 ? 0 : index;
    }

    private void ScrollBackwards() => Step(-1);
    private void ScrollForward(MouseEventArgs obj) => Step(1);
    /// <summary>
    /// The added Count corrects C#'s negative remainder. Stepping back from 0 gives ((-1 % 20) +
    /// 20) % 20 = 19, and stepping forward from 19 gives (20 % 20 + 20) % 20 = 0.
    /// </summary>
    private void Step(int step) => _startIndex = ((_startIndex + step) % Palette.Count + Palette.Count) % Palette.Count;

    private async Task HandleSelect(Color newValue)
    {
        // The swatches are plain divs, whose disabled attribute does not block clicks, so this
        // check is what keeps a disabled picker from reporting a selection.
        if (!Enabled)
            return;
        await ValueChanged.InvokeAsync(newValue);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex justify-between w-[296px] property-grid-input-bg rounded group");

        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "class", "flex justify-center items-center \n                   h-8 w-[50px] max-w-[50px]\n                   rounded-l\n                   bg-property-grid-button-bg\n                   active:bg-property-grid-button-active-bg\n                   hover:bg-property-grid-button-hover-bg\n                   disabled:bg-property-grid-button-disabled-bg\n                   focus:outline-none");
        builder.AddAttribute(4, "disabled", !Enabled);
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ScrollBackwards));
        builder.OpenComponent<BelbenoSvgIcon>(6);
        builder.AddComponentParameter(7, "class", "fill-svg-fill w-full h-full");
        builder.AddComponentParameter(8, "Icon", BelbenoSvgIcons.ArrowLeft);
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(9, "\n\n    ");

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "w-[196px]");

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "hidden group-hover:flex h-full");
        // Always draws seven swatches, wrapping with the modulo: a start of 17 shows indices 17,
        // 18, 19, 0, 1, 2 and 3. Seven w-7 swatches at Tailwind's default size fill the 196px
        // strip.
        for (var i = _startIndex; i < _startIndex + 7; i++)
        {
            // color is declared inside the loop, so each click handler captures its own swatch's
            // colour rather than the last one.
            var color = Palette[i % Palette.Count];
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "w-7 h-full cursor-pointer");
            builder.AddAttribute(16, "style", "background-color: rgb(" + color.R + ", " + color.G + ", " + color.B + ")");
            builder.AddAttribute(17, "disabled", !Enabled);
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await HandleSelect(color)));
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.AddMarkupContent(19, "\n        \n        ");

        builder.OpenElement(20, "div");
        // Visible only while the group is not hovered; this strip shows the current Value rather
        // than the palette window.
        builder.AddAttribute(21, "class", "flex h-full group-hover:hidden");
        builder.AddAttribute(22, "style", "background-color: rgb(" + Value.R + ", " + Value.G + ", " + Value.B + ")");
        builder.CloseElement();

        builder.CloseElement();

        builder.AddMarkupContent(23, "\n\n    ");

        builder.OpenElement(24, "button");
        builder.AddAttribute(25, "class", "flex justify-center items-center \n                   h-8 w-[50px] max-w-[50px]\n                   rounded-r\n                   bg-property-grid-button-bg\n                   active:bg-property-grid-button-active-bg\n                   hover:bg-property-grid-button-hover-bg\n                   disabled:bg-property-grid-button-disabled-bg\n                   focus:outline-none");
        builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ScrollForward));
        builder.AddAttribute(27, "disabled", !Enabled);
        builder.OpenComponent<BelbenoSvgIcon>(28);
        builder.AddComponentParameter(29, "class", "fill-svg-fill w-full h-full");
        builder.AddComponentParameter(30, "Icon", BelbenoSvgIcons.ArrowRight);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }
}
