// Stand-in for Telerik UI for Blazor: TelerikForm (an EditForm over its Model with its items and buttons, a
// submit fires OnSubmit) and FormItem (its template).
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace Telerik.Blazor.Components;

/// <summary>
/// Wraps Model in an EditContext and renders an EditForm holding the form items, then a button row
/// that falls back to a single Submit button. Unlike Telerik's form, it takes no EditContext
/// parameter, has no OnValidSubmit or OnInvalidSubmit, and renders nothing while Model is null.
/// </summary>
public class TelerikForm : TelerikComponentBase
{
    private EditContext _context;

    [Parameter] public object Model { get; set; }
    [Parameter] public RenderFragment FormItems { get; set; }
    [Parameter] public RenderFragment FormButtons { get; set; }
    [Parameter] public FormButtonsLayout ButtonsLayout { get; set; }
    [Parameter] public EventCallback<EditContext> OnSubmit { get; set; }

    protected override void OnParametersSet()
    {
        if (_context == null || !ReferenceEquals(_context.Model, Model)) _context = Model != null ? new EditContext(Model) : null;
    }

    private Task Submit(EditContext ctx) => OnSubmit.InvokeAsync(ctx);

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        if (_context == null) return;
        b.OpenComponent<EditForm>(0);
        b.AddComponentParameter(1, "EditContext", _context);
        b.AddComponentParameter(2, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, Submit));
        b.AddComponentParameter(3, "class", Css("k-form"));
        b.AddComponentParameter(4, "ChildContent", (RenderFragment<EditContext>)(ctx => f =>
        {
            f.OpenElement(1, "div");
            f.AddAttribute(2, "class", "k-form-layout");
            f.OpenComponent<CascadingValue<TelerikForm>>(3);
            f.AddComponentParameter(4, "Value", this);
            f.AddComponentParameter(5, "IsFixed", true);
            f.AddComponentParameter(6, "ChildContent", FormItems);
            f.CloseComponent();
            f.CloseElement();
            f.OpenElement(7, "div");
            f.AddAttribute(8, "class", "k-form-buttons k-justify-content-" + ButtonsLayout.ToString().ToLowerInvariant());
            f.AddAttribute(9, "style", "display:flex;gap:.5rem;justify-content:" + ButtonsLayout switch
            {
                FormButtonsLayout.End => "flex-end", FormButtonsLayout.Center => "center",
                FormButtonsLayout.Stretch => "stretch", _ => "flex-start"
            });
            if (FormButtons != null) f.AddContent(10, FormButtons);
            else
            {
                f.OpenElement(11, "button");
                f.AddAttribute(12, "type", "submit");
                f.AddAttribute(13, "class", "k-button k-button-solid-primary");
                f.AddContent(14, Msg("Form_Submit", "Submit"));
                f.CloseElement();
            }
            f.CloseElement();
        }));
        b.CloseComponent();
    }
}

/// <summary>
/// Renders only its Template, whereas Telerik's FormItem can also build a label and editor from its
/// Field.
/// </summary>
public class FormItem : TelerikComponentBase
{
    [Parameter] public RenderFragment Template { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", Css("k-form-field"));
        b.AddContent(2, Template);
        b.CloseElement();
    }
}
