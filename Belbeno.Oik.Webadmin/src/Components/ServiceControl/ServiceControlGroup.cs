/*
 * Wraps child content in a rounded pill and places a tooltip element beside it. CSS shows the
 * tooltip while the pill is hovered and hides it when its text is empty. Both elements get new
 * GUID ids for each instance, and after the first render a JS interop call uses these ids to
 * position the tooltip relative to the content. A class attribute passed by the parent is appended
 * to the outer container's classes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Belbeno.Oik.Webadmin.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Belbeno.Oik.Webadmin.Components.ServiceControl
{
    public class ServiceControlGroup : ComponentBase
    {
        [Inject]
        public IJsInterop JsInterop { get; set; } = null!;
        
        [Parameter]
        public RenderFragment? ChildContent { get; set; }

        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object>? AdditionalAttributes { get; set; }

        [Parameter]
        public string Tooltip { get; set; } = string.Empty;

        /// <summary>
        /// The ids stay fixed for the component's lifetime, so positioning done once after the
        /// first render keeps targeting the same elements.
        /// </summary>
        private readonly Guid _baseContentId = Guid.NewGuid();
        private readonly Guid _tooltipId = Guid.NewGuid();

        private string ExtraClasses
        {
            get
            {
                // Yields empty when no attributes were captured or none is named class; comparing
                // with != true covers the null dictionary as well.
                if (AdditionalAttributes?.TryGetValue("class", out var classAttrValue) != true)
                    return string.Empty;

                return classAttrValue.ToString() ?? string.Empty;
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex relative items-center " + ExtraClasses);

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "flex p-1 max-w-max rounded-full bg-button-header-bg items-center peer");
            builder.AddAttribute(4, "id", _baseContentId);
            builder.AddContent(5, ChildContent);
            builder.CloseElement();

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "id", _tooltipId);
            // peer-has-[:hover]:visible reveals the tooltip while the sibling marked peer contains
            // a hovered element; has-[:empty]:hidden hides it while the span holds no text.
            builder.AddAttribute(8, "class", "flex items-center absolute z-10 h-6 py-[7px] px-3 w-max\n                                 rounded bg-tooltip-bg \n                                 collapse peer-has-[:hover]:visible has-[:empty]:hidden\n                                 text-text-color text-[9px]");
            builder.OpenElement(9, "span");
            builder.AddContent(10, Tooltip);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Positioning runs only once; later renders that change Tooltip keep the original
            // position.
            if (!firstRender)
                return;

            await JsInterop.SetAbsolutesRelativeLeftPosition($"{_baseContentId}", $"{_tooltipId}", 4);
        }
    }
}
