/*
 * Opens a Telerik grid of TItem in a render tree, taking TItem from the types of the data and
 * selection arguments so the caller need not name it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Telerik.Blazor;
using Telerik.Blazor.Components;

// The type-inference helper the Razor compiler writes for the grid in SchemePlacardsConfig's
// markup; the component's render code (compiled markup) calls it.
namespace __Blazor.Belbeno.Oik.Web.ClientX.Components.SchemePlacardsConfig
{
    internal static class TypeInference
    {
        /// <summary>
        /// Each __seqN is the sequence number of one grid parameter, which keeps it stable across
        /// renders; seq belongs to the grid itself.
        /// </summary>
        public static void CreateTelerikGrid_0<TItem>(RenderTreeBuilder __builder, int seq,
            int __seq0, IEnumerable<TItem> __arg0,
            int __seq1, IEnumerable<TItem> __arg1,
            int __seq2, EventCallback<IEnumerable<TItem>> __arg2,
            int __seq3, GridSelectionMode __arg3,
            int __seq4, string __arg4,
            int __seq5, string __arg5,
            int __seq6, RenderFragment __arg6)
        {
            __builder.OpenComponent<TelerikGrid<TItem>>(seq);
            __builder.AddComponentParameter(__seq0, "Data", __arg0);
            // SelectedItems and SelectedItemsChanged are the two halves of a two-way selection
            // binding.
            __builder.AddComponentParameter(__seq1, "SelectedItems", __arg1);
            __builder.AddComponentParameter(__seq2, "SelectedItemsChanged", __arg2);
            __builder.AddComponentParameter(__seq3, "SelectionMode", __arg3);
            __builder.AddComponentParameter(__seq4, "Size", __arg4);
            __builder.AddComponentParameter(__seq5, "Class", __arg5);
            __builder.AddComponentParameter(__seq6, "GridColumns", __arg6);
            __builder.CloseComponent();
        }
    }
}
