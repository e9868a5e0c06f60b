/*
 * Shows a modal panel only while Visible is true: an Overlay wraps a panel that holds a close
 * button and the caller's ChildContent. The close button, and an overlay click when
 * CloseOnOverlayClick is set, both go through Close. Close sets InternalVisible to false, which
 * updates Visible and raises VisibleChanged, so a parent bound with @bind-Visible sees the dialog
 * close. The OnKeyDown callback is handed to the Overlay as its own OnKeyDown parameter.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Belbeno.Oik.Web.ClientX.Components;

[Authorize]
public class DialogWindow : ComponentBase
{
    [Parameter]
    public RenderFragment? ChildContent { get; set; }
    
    [Parameter]
    public bool CloseButtonIsPrimary { get; set; }

    [Parameter]
    public bool Visible { get; set; }
    
    [Parameter]
    public bool CloseOnOverlayClick { get; set; }
    
    [Parameter]
    public EventCallback<bool> VisibleChanged { get; set; }
    
    [Parameter]
    public EventCallback<KeyboardEventArgs> OnKeyDown { get; set; }

    /// <summary>
    /// The setter ignores a value equal to the current one, so VisibleChanged fires only on a real
    /// change; closing an already hidden dialog raises nothing.
    /// </summary>
    private bool InternalVisible
    {
        get => Visible;
        set
        {
            if (Visible == value)
            {
                return;
            }

            Visible = value;
            VisibleChanged.InvokeAsync(Visible);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!Visible)
        {
            return;
        }

        builder.OpenComponent<Overlay>(0);
        builder.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create(this, OnOverlayClick));
        builder.AddComponentParameter(2, "OnKeyDown", EventCallback.Factory.Create(this, OnKeyDown));
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(4, "div");
            content.AddAttribute(5, "class",
                "relative bg-popup-bg text-text-color shadow-lg rounded overflow-auto min-w-[320px] max-h-full");
            // Keeps clicks inside the panel from bubbling up to the Overlay's OnClick, so clicking
            // the dialog's content does not run OnOverlayClick.
            content.AddEventStopPropagationAttribute(6, "onclick", true);
            // The two branches use distinct sequence numbers, so the renderer treats each close
            // button as a separate component when CloseButtonIsPrimary changes.
            if (CloseButtonIsPrimary)
            {
                content.OpenComponent<ButtonClosePrimary>(7);
                content.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create(this, Close));
                content.CloseComponent();
            }
            else
            {
                content.OpenComponent<ButtonClose>(9);
                content.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create(this, Close));
                content.CloseComponent();
            }
            content.AddContent(11, ChildContent);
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
        if (CloseOnOverlayClick)
        {
            Close();
        }
    }
}
