/*
 * Renders a floating panel for moving a placard: a cross of four arrow buttons, then a save button
 * and a discard button. Each button only raises one of the parent's callbacks. The component keeps
 * no position or edit state, so the parent must apply each move, save or discard itself. When
 * IsVisible is false nothing is rendered at all.
 */
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Components;

[Authorize]
public class SchemePlacardPan: ComponentBase
{
    /// <summary>
    /// When false, BuildRenderTree returns before emitting any frame, so the panel's elements are
    /// removed from the page rather than hidden by CSS.
    /// </summary>
    [Parameter, EditorRequired] public bool IsVisible { get; set; }

    /// <summary>
    /// The four move callbacks are raised with no arguments on each click of their arrow. The
    /// parent decides the step size and updates the placard.
    /// </summary>
    [Parameter, EditorRequired] public EventCallback OnMovePlacardLeft { get; set; }
    
    [Parameter, EditorRequired] public EventCallback OnMovePlacardRight { get; set; }
    
    [Parameter, EditorRequired] public EventCallback OnMovePlacardUp { get; set; }
    
    [Parameter, EditorRequired] public EventCallback OnMovePlacardDown { get; set; }
    
    /// <summary>
    /// Save and discard are plain notifications. Committing or restoring the placard's earlier
    /// position is entirely the parent's job.
    /// </summary>
    [Parameter, EditorRequired] public EventCallback OnSaveChanges { get; set; }
    
    [Parameter, EditorRequired] public EventCallback OnDiscardChanges { get; set; }
    
    /// <summary>
    /// Blazor diffs renders by the sequence numbers given to each frame, so every number must stay
    /// unique and fixed to its place in the code. Give new frames new numbers instead of
    /// renumbering the existing ones.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Returning before any frame is opened leaves an empty tree, which is valid and removes
        // the whole panel.
        if (!IsVisible)
            return;
        
        __builder.OpenElement(0, "div");
        // overflow-auto together with max-h-full lets the panel scroll instead of overflowing when
        // its container is shorter than the content.
        __builder.AddAttribute(1, "class", "relative bg-popup-bg text-text-color shadow-lg rounded overflow-auto max-h-full");
        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "p-4");
        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "mb-4");
        __builder.AddContent(6, L.Scheme__PlacardPanMode_Title);
        __builder.CloseElement();
        // Whitespace between sibling elements is emitted as markup so inline spacing matches the
        // element layout.
        __builder.AddMarkupContent(7, "\r\n\r\n    ");
        __builder.OpenElement(8, "div");
        __builder.AddAttribute(9, "class", "text-center");
        __builder.OpenElement(10, "div");
        // Buttons are placed by explicit row and column, not by source order: left at row 2 col 1,
        // up at row 1 col 2, right at row 2 col 3, down at row 3 col 2. The centre and corners
        // stay empty and form a cross.
        __builder.AddAttribute(11, "class", "inline-grid grid-cols-3 grid-rows-3");
        __builder.OpenComponent<ButtonIconBelbeno>(12);
        __builder.AddComponentParameter(13, "Glyph", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Belbeno.Oik.Web.ClientX.Models.BelbenoGlyph>(Models.BelbenoGlyph.ArrowLeft));
        // The parameterless parent callback is adapted to the EventCallback<MouseEventArgs> type
        // the onclick parameter expects. The mouse details are not passed on to the parent.
        __builder.AddComponentParameter(14, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnMovePlacardLeft));
        __builder.AddComponentParameter(15, "class", "row-start-2 col-start-1");
        __builder.CloseComponent();
        __builder.AddMarkupContent(16, "\r\n        ");
        __builder.OpenComponent<ButtonIconBelbeno>(17);
        __builder.AddComponentParameter(18, "Glyph", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Belbeno.Oik.Web.ClientX.Models.BelbenoGlyph>(Models.BelbenoGlyph.ArrowUp));
        __builder.AddComponentParameter(19, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnMovePlacardUp));
        __builder.AddComponentParameter(20, "class", "row-start-1 col-start-2");
        __builder.CloseComponent();
        __builder.AddMarkupContent(21, "\r\n        ");
        __builder.OpenComponent<ButtonIconBelbeno>(22);
        __builder.AddComponentParameter(23, "Glyph", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Belbeno.Oik.Web.ClientX.Models.BelbenoGlyph>(Models.BelbenoGlyph.ArrowRight));
        __builder.AddComponentParameter(24, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnMovePlacardRight));
        __builder.AddComponentParameter(25, "class", "row-start-2 col-start-3");
        __builder.CloseComponent();
        __builder.AddMarkupContent(26, "\r\n        ");
        __builder.OpenComponent<ButtonIconBelbeno>(27);
        __builder.AddComponentParameter(28, "Glyph", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Belbeno.Oik.Web.ClientX.Models.BelbenoGlyph>(Models.BelbenoGlyph.ArrowDown));
        __builder.AddComponentParameter(29, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnMovePlacardDown));
        __builder.AddComponentParameter(30, "class", "row-start-3 col-start-2");
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(31, "\r\n\r\n    ");
        __builder.OpenElement(32, "div");
        __builder.AddAttribute(33, "class", "mt-4");
        // Save uses the outlined button with its own child content, an icon followed by localized
        // text.
        __builder.OpenComponent<ButtonOutline>(34);
        __builder.AddComponentParameter(35, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnSaveChanges));
        __builder.AddComponentParameter(36, "class", "flex items-center justify-center space-x-2 w-full");
        // The child fragment uses a separate builder and is run when ButtonOutline renders its
        // content. Its sequence numbers continue this method's series.
        __builder.AddAttribute(37, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenComponent<IconBelbeno>(38);
            __builder2.AddComponentParameter(39, "Glyph", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Belbeno.Oik.Web.ClientX.Models.BelbenoGlyph>(BelbenoGlyph.Save));
            __builder2.CloseComponent();
            __builder2.AddContent(40, " ");
            __builder2.OpenElement(41, "span");
            __builder2.AddContent(42, L.Scheme__PlacardPanMode_SaveChanges);
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(43, "\r\n    ");
        __builder.OpenElement(44, "div");
        __builder.AddAttribute(45, "class", "mt-2");
        __builder.OpenComponent<ButtonOutline>(46);
        __builder.AddComponentParameter(47, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnDiscardChanges));
        // The Tailwind ! prefix makes the alert text colour important, so it overrides any text
        // colour the button sets. This marks discard as the destructive action.
        __builder.AddComponentParameter(48, "class", "flex items-center justify-center space-x-2 w-full !text-alert-brush");
        __builder.AddAttribute(49, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenComponent<IconBelbeno>(50);
            __builder2.AddComponentParameter(51, "Glyph", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Belbeno.Oik.Web.ClientX.Models.BelbenoGlyph>(BelbenoGlyph.Close));
            __builder2.CloseComponent();
            __builder2.AddContent(52, " ");
            __builder2.OpenElement(53, "span");
            __builder2.AddContent(54, L.Scheme__PlacardPanMode_DiscardChanges);
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
        __builder.CloseElement();
        // The last two closes end the padded wrapper and the outer panel opened at the top.
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
