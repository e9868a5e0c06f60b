/*
 * Edits a placard configuration through number and text inputs for index and comment. Unless
 * ground configuration is permitted, it also shows a position selector and a single-select grid of
 * scales. Each handler writes the new value straight into the Config instance it was given, then
 * raises ConfigChanged with that same instance. The property assignments only compile for a
 * reference type, so the parent's object is changed even if ConfigChanged is not handled. The
 * Config/ConfigChanged pair follows Blazor's two-way binding naming, so a parent can bind to it.
 */
using Belbeno.Oik.Web.ClientX.Models.Placards;
using Belbeno.Oik.Web.ClientX.Models.Scheme;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Components;

[Authorize]
public class SchemePlacardsConfig : ComponentBase
{
    /// <summary>
    /// Must be set before the first render. BuildRenderTree reads its members directly, so a null
    /// Config throws.
    /// </summary>
    [Parameter, EditorRequired] public PlacardConfig Config { get; set; }
    /// <summary>
    /// Optional: with no handler, InvokeAsync completes without doing anything, but the mutation of
    /// Config has already happened.
    /// </summary>
    [Parameter] public EventCallback<PlacardConfig> ConfigChanged { get; set; }
    /// <summary>
    /// When true, the position and scale sections are left out. Index and comment are always shown.
    /// </summary>
    [Parameter] public bool IsPermittedGroundConfig { get; set; } = false;
    
    /// <summary>
    /// Every handler follows the same order: store into Config first, then notify. A listener
    /// therefore always reads the updated values.
    /// </summary>
    private async Task OnPositionSelected(TmPlacardPosition newPosition)
    {
        Config.SelectedPosition = newPosition;
        await ConfigChanged.InvokeAsync(Config);
    }
    
    /// <summary>
    /// The grid reports the whole selection as a sequence. In single mode it holds at most one
    /// scale. The sequence is stored as received, without copying.
    /// </summary>
    private async Task OnSelectedItemsChange(IEnumerable<SchemePlacardScale> newItems)
    {
        Config.SelectedScales = newItems;
        await ConfigChanged.InvokeAsync(Config);
    }    
    
    /// <summary>
    /// The value stays a string even though the input is numeric. Nothing here parses or
    /// range-checks it, so an empty or non-numeric entry is stored as is.
    /// </summary>
    private async Task OnIndexChange(string newIndex)
    {
        Config.IndexString = newIndex;
        await ConfigChanged.InvokeAsync(Config);
    }

    private async Task OnCommentChange(string newComment)
    {
        Config.Comment = newComment;
        await ConfigChanged.InvokeAsync(Config);
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "mb-8");
        __builder.OpenElement(2, "div");
        __builder.AddContent(3, L.Scheme__PlacardConfig_Index);
        __builder.CloseElement();
        __builder.AddMarkupContent(4, "\r\n  ");
        __builder.OpenComponent<Input>(5);
        __builder.AddComponentParameter(6, "type", "number");
        __builder.AddComponentParameter(7, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Config.IndexString));
        // Value is read from Config on every render, so the input shows whatever the parent holds
        // after it re-renders.
        __builder.AddComponentParameter(8, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<string>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, new Func<string, System.Threading.Tasks.Task>(OnIndexChange))));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(9, "\r\n\r\n");
        __builder.OpenElement(10, "div");
        __builder.AddAttribute(11, "class", "mb-8");
        __builder.OpenElement(12, "div");
        __builder.AddContent(13, L.Scheme__PlacardConfig_Comment);
        __builder.CloseElement();
        __builder.AddMarkupContent(14, "\r\n  ");
        __builder.OpenComponent<Input>(15);
        __builder.AddComponentParameter(16, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Config.Comment));
        __builder.AddComponentParameter(17, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<string>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, new Func<string, System.Threading.Tasks.Task>(OnCommentChange))));
        __builder.CloseComponent();
        __builder.CloseElement();
        // Frames 18 to 43 exist only in this branch. Toggling IsPermittedGroundConfig adds or
        // removes them as a block without disturbing the index and comment frames.
        if (!IsPermittedGroundConfig)
        {
            __builder.OpenElement(18, "div");
            __builder.AddAttribute(19, "class", "mb-12");
            __builder.OpenElement(20, "div");
            __builder.AddAttribute(21, "class", "mb-1");
            __builder.AddContent(22, L.Scheme__PlacardConfig_Position);
            __builder.CloseElement();
            __builder.AddMarkupContent(23, "\r\n    ");
            // The selector keeps no selection of its own. Its highlight changes only after
            // OnPositionSelected stores the new position and this component renders again with it.
            __builder.OpenComponent<SchemePlacardsPositionSelector>(24);
            __builder.AddComponentParameter(25, "PlacardPosition", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Belbeno.Oik.Web.ClientX.Models.Tm.TmPlacardPosition>(Config.SelectedPosition));
            __builder.AddComponentParameter(26, "OnPositionSelected", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Belbeno.Oik.Web.ClientX.Models.Tm.TmPlacardPosition>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Belbeno.Oik.Web.ClientX.Models.Tm.TmPlacardPosition>(this, new Func<Belbeno.Oik.Web.ClientX.Models.Tm.TmPlacardPosition, System.Threading.Tasks.Task>(OnPositionSelected))));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.OpenElement(27, "div");
            __builder.AddAttribute(28, "class", "mb-8");
            __builder.OpenElement(29, "div");
            __builder.AddAttribute(30, "class", "mb-1");
            __builder.AddContent(31, L.Scheme__PlacardConfig_Scale);
            __builder.CloseElement();
            __builder.AddMarkupContent(32, "\r\n    ");
            // Builds the Telerik grid over Config.Scales, with Config.SelectedScales as the
            // current selection, OnSelectedItemsChange as the change handler and single selection
            // mode.
            __Blazor.Belbeno.Oik.Web.ClientX.Components.SchemePlacardsConfig.TypeInference.CreateTelerikGrid_0<Belbeno.Oik.Web.ClientX.Models.Placards.SchemePlacardScale>(__builder, 33, 34,
                Config.Scales,
                35,
                Config.SelectedScales,
                36, Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Collections.Generic.IEnumerable<Belbeno.Oik.Web.ClientX.Models.Placards.SchemePlacardScale>>(
                    this,
                    new Func<System.Collections.Generic.IEnumerable<Belbeno.Oik.Web.ClientX.Models.Placards.SchemePlacardScale>, System.Threading.Tasks.Task>(scaleList => OnSelectedItemsChange(scaleList))
                ), 37, Telerik.Blazor.GridSelectionMode.Single, 38,
                "sm",
                39, "max-w-[210px] grid-no-scroll grid-no-headers grid-no-borders", 40, new Microsoft.AspNetCore.Components.RenderFragment((__builder2) => {
                __builder2.OpenComponent<Telerik.Blazor.Components.GridColumn>(41);
                // The field is given by name as a string, so it must match a property of
                // SchemePlacardScale. Renaming that property is not caught at build time.
                __builder2.AddComponentParameter(42, "Field", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("Name"));
                __builder2.AddComponentParameter(43, "Width", "200px");
                __builder2.CloseComponent();
            }));
            __builder.CloseElement();
        }
    }
    
}
