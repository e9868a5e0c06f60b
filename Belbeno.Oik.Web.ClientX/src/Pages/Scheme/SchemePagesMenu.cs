/*
 * Draws a toggle button that opens a dropdown list of links, one per page of a scheme document.
 * Each link points at that page's zero-based index, under a "/sa" prefix when the layout is
 * standalone. The open state lives only in this component.
 */
using Belbeno.Oik.Web.ClientX.Components;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.ClientX.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace Belbeno.Oik.Web.ClientX.Pages.Scheme
{
    [Authorize]
    public class SchemePagesMenu : OikComponent
    {
        [Parameter, EditorRequired] public Guid DocId { get; set; }
        [Parameter, EditorRequired] public List<string> PagesNames { get; set; } = new();

        /// <summary>
        /// Flipped by Toggle on each button click; it decides whether the dropdown list is drawn.
        /// </summary>
        private bool _isOpen;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A document with zero or one page renders nothing at all, not even the toggle button.
            if (PagesNames.Count < 2) return;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "relative");

            builder.OpenComponent<ButtonToolbarIconBelbeno>(2);
            builder.AddComponentParameter(3, "Glyph", BelbenoGlyph.OpenPages);
            builder.AddComponentParameter(4, "title", L.Scheme__Pages_Toggle);
            builder.AddComponentParameter(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Toggle));
            builder.CloseComponent();

            if (_isOpen)
            {
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "fixed inset-x-2 md:absolute md:inset-x-auto z-10 mt-2.5 bg-popup-bg rounded shadow px-1 md:px-2");
                builder.OpenElement(8, "ul");

                for (var i = 0; i < PagesNames.Count; i++)
                {
                    // The loop variable is copied because the content lambdas run after the loop
                    // has finished. With three pages, capturing i directly would read
                    // PagesNames[3] and fail.
                    var index = i;
                    builder.OpenElement(9, "li");
                    builder.AddAttribute(10, "class", "py-2 whitespace-nowrap");

                    // Only the link prefix differs between the two branches, for example
                    // "/sa/scheme/{id}/1" versus "/scheme/{id}/1" for the second page.
                    if (IsStandaloneLayout)
                    {
                        builder.OpenComponent<NavLink>(11);
                        builder.AddComponentParameter(12, "href", $"/sa/scheme/{DocId}/{index}");
                        builder.AddAttribute(13, "ChildContent", (RenderFragment)(content => content.AddContent(14, PagesNames[index])));
                        builder.CloseComponent();
                    }
                    else
                    {
                        builder.OpenComponent<NavLink>(15);
                        builder.AddComponentParameter(16, "href", $"/scheme/{DocId}/{index}");
                        builder.AddAttribute(17, "ChildContent", (RenderFragment)(content => content.AddContent(18, PagesNames[index])));
                        builder.CloseComponent();
                    }

                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        private void Toggle()
        {
            _isOpen = !_isOpen;
        }
    }
}
