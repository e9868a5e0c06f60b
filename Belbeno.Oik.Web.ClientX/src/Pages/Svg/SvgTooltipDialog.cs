/*
 * Builds a fixed-position tooltip for one SVG element, then asks JS interop to position it at X, Y
 * after each render. The outer div's id, built from Id, is the link between the markup and that
 * interop call. The content has up to three sections: the main tag's name, value and change time;
 * a navigation label when the element opens a document; and custom tooltip text. Nothing is
 * rendered while Element is null.
 */
using Belbeno.Oik.Web.ClientX.Components;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models.Svg;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Belbeno.Oik.Web.ClientX.Pages.Svg
{
    [Authorize]
    public class SvgTooltipDialog : ComponentBase
    {
        [Inject]
        private IJsInterop JsInterop { get; set; } = null!;

        [Parameter, EditorRequired]
        public Element Element { get; set; } = null!;

        [Parameter, EditorRequired]
        public float X { get; set; }

        [Parameter, EditorRequired]
        public float Y { get; set; }

        [Parameter, EditorRequired]
        public string Id { get; set; } = string.Empty;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // EditorRequired only produces a design-time warning, so Element can still be null
            // here; the early return then emits no markup at all.
            if (Element == null)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", "canvas-tooltip-" + Id);
            // The div starts with the invisible class, so this markup alone does not display it;
            // its id is the value passed to the interop call in OnAfterRender.
            builder.AddAttribute(2, "class", "fixed bg-popup-bg shadow-xl invisible");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "mx-2 divide-y *:py-2 text-xs");

            if (Element.MainTmTag != null)
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "space-y-1");

                builder.OpenElement(7, "div");
                builder.AddContent(8, Element.MainTmTag.Name);
                builder.CloseElement();

                builder.AddMarkupContent(9, "\r\n        ");

                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "flex justify-between space-x-4");

                builder.OpenElement(12, "div");
                builder.AddContent(13, Element.MainTmTag.ValueToDisplay);
                builder.CloseElement();

                builder.AddMarkupContent(14, "\r\n          ");

                builder.OpenElement(15, "div");
                builder.OpenComponent<SecondaryText>(16);
                builder.AddAttribute(17, "ChildContent", (RenderFragment)(childBuilder =>
                    childBuilder.AddContent(18, Element.MainTmTag.ChangeTime?.ToString("dd.MM.yyyy HH:mm:ss"))));
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }

            // Each section is controlled by its own flag, so any combination of the three can
            // appear, and the parent's divide-y class draws separators between whichever ones
            // render.
            if (Element.HasDocumentForClick)
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "flex justify-between space-x-4");

                builder.OpenElement(21, "div");
                builder.OpenComponent<SecondaryText>(22);
                builder.AddAttribute(23, "ChildContent", (RenderFragment)(childBuilder =>
                    childBuilder.AddMarkupContent(24, "Переход на")));
                builder.CloseComponent();
                builder.CloseElement();

                builder.AddMarkupContent(25, "\r\n        ");
                // This label is fixed markup and does not depend on which document the element
                // links to.
                builder.AddMarkupContent(26, "<div>Документ</div>");

                builder.CloseElement();
            }

            if (Element.HasCustomToolTip)
            {
                builder.OpenElement(27, "div");
                builder.AddContent(28, Element.CustomToolTip);
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <inheritdoc />
        protected override void OnAfterRender(bool firstRender)
        {
            // This runs after every render, not only the first, so the tooltip is repositioned
            // each time X, Y or the content changes.
            JsInterop.EnsureCanvasTooltipPosition(Id, X, Y);
        }
    }
}
