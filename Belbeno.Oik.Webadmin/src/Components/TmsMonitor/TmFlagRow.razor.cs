/*
 * Code-behind for a Blazor row component that displays one flag with a combined title and passes
 * that flag back to the parent when clicked.
 */
using Microsoft.AspNetCore.Components;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Webadmin.Components.TmsMonitor
{
    public partial class TmFlagRow
    {
        [Parameter]
        [EditorRequired]
        public TmFlags Flag { get; set; } = default;

        [Parameter]
        [EditorRequired]
        public TmType Type { get; set; } = default;

        [Parameter]
        public bool IsActive { get; set; } = false;

        [Parameter]
        public string Name { get; set; } = string.Empty;

        [Parameter]
        public string CustomName { get; set; } = string.Empty;

        [Parameter]
        public EventCallback<TmFlags> Clicked { get; set; }

        /// <summary>
        /// A CustomName is appended in parentheses only when non-empty, e.g. Name "Alarm" with
        /// CustomName "Fire" gives "Alarm (Fire)".
        /// </summary>
        private string Title { get => Name + (string.IsNullOrEmpty(CustomName) ? "" : $" ({CustomName})"); }


        private async Task OnClicked()
        {
            // The row's own Flag is sent, so one parent handler can serve many rows.
            await Clicked.InvokeAsync(Flag);
        }
    }
}
