/*
 * Renders the same Svg component as the regular SVG page, but at /sa/svg/{guid} inside
 * StandaloneLayout. On initialization it sets only a title, with no page icon.
 */
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.ClientX.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Belbeno.Oik.Web.ClientX.Pages.Svg
{
    [Authorize]
    [Layout(typeof(StandaloneLayout))]
    [Route("/sa/svg/{docId:guid}")]
    public class SvgStandalonePage : OikStandalonePage
    {
        [Parameter]
        public Guid DocId { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Svg>(0);
            // The fixed sequence numbers 0 and 1 let Blazor's diffing match this component across
            // re-renders.
            builder.AddComponentParameter(1, nameof(Svg.DocId), DocId);
            builder.CloseComponent();
        }

        protected override Task OnInitializedAsync()
        {
            SetTitle(L.DocType_Svg);

            return Task.CompletedTask;
        }
    }
}
