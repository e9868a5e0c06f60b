/*
 * Renders a modal box over an Overlay while Visible is true, placing the child content inside it.
 * A click on the overlay hides the dialog only when CloseOnOverlayClick is set, and the new state
 * is reported through VisibleChanged. Key presses on the overlay go straight to the OnKeyDown
 * callback.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Belbeno.Oik.Webadmin.Components;

public class DialogWindow : ComponentBase
{
    [Parameter] public RenderFragment ChildContent { get; set; } = default!;
    [Parameter] public bool Visible { get; set; }
    [Parameter] public bool CloseOnOverlayClick { get; set; }
    [Parameter] public EventCallback<bool> VisibleChanged { get; set; }
    [Parameter] public EventCallback<KeyboardEventArgs> OnKeyDown { get; set; }

    /// <summary>
    /// Writes the Visible parameter directly and notifies the parent, skipping unchanged values.
    /// The parent's next render replaces Visible with whatever value it passes in.
    /// </summary>
    private bool InternalVisible
    {
        get => Visible;
        set
        {
            if (Visible == value) return;

            Visible = value;
            // The callback's task is started but not awaited.
            VisibleChanged.InvokeAsync(Visible);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!Visible) return;

        builder.OpenComponent<Overlay>(0);
        builder.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create(this, OnOverlayClick));
        builder.AddComponentParameter(2, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(4, "div");
            content.AddAttribute(5, "class", "relative bg-popup-bg text-text-color shadow-lg rounded min-w-[286px] max-h-full");
            // Stops clicks inside the box from bubbling to the overlay, whose handler could
            // otherwise close the dialog.
            content.AddEventStopPropagationAttribute(6, "onclick", true);
            content.AddContent(7, ChildContent);
            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    private void Close()
    {
        InternalVisible = false;
    }

    private void OnOverlayClick()
    {
        if (CloseOnOverlayClick) Close();
    }
}
