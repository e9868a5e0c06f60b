/*
 * Shows the TmAnalog items passed in by the parent inside a padded container. They appear as a
 * TableTmAnalogs table, or as a localized no-analogs message when the list is empty. OnInitialized
 * copies the TmAnalogs parameter into a private list sorted by TmAddr, and BuildRenderTree reads
 * only that copy. Focus requests raised by the table for a TmAddr are forwarded to the parent's
 * OnTmAddrFocusRequested callback.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Belbeno.Oik.Web.ClientX.Components;

[Authorize]
public class SchemeTmAnalogsDialog : ComponentBase, IDisposable
{
    /// <summary>
    /// Filled once in OnInitialized and never refilled, so later values of TmAnalogs do not change
    /// what is rendered.
    /// </summary>
    readonly List<TmAnalog> _analogs = new();

    [Parameter, EditorRequired]
    public List<TmAnalog> TmAnalogs { get; set; } = new();

    [Parameter, EditorRequired]
    public EventCallback<TmAddr> OnTmAddrFocusRequested { get; set; }

    [Parameter]
    public EventCallback OnCloseRequested { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "p-4");

        if (_analogs.Count > 0)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "mt-4");

            builder.OpenComponent<TableTmAnalogs>(4);
            // Wrapping the parent callback with this component as receiver sends the table's
            // TmAddr to the parent, then re-renders this dialog once it completes.
            builder.AddComponentParameter(5, "CustomOpenSchemeHandler",
                EventCallback.Factory.Create<TmAddr>(this, OnTmAddrFocusRequested));
            builder.AddComponentParameter(6, "Analogs", _analogs);
            builder.CloseComponent();

            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(7, "div");
            builder.AddContent(8, L.Scheme__TmAnalogs_NoAnalogs);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // OrderBy is stable, so analogs sharing a TmAddr keep their incoming order.
        _analogs.AddRange(TmAnalogs.OrderBy(tag => tag.TmAddr));
    }

    public void Dispose()
    {

    }
}
