// Stand-in for Telerik UI for Blazor: root component, buttons, icons, loaders and notifications as plain HTML.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Telerik.FontIcons;
using Telerik.SvgIcons;

namespace Telerik.Blazor.Components;

public class TelerikRootComponent : TelerikComponentBase
{
    private DialogFactory _dialogs;

    [Parameter] public RenderFragment ChildContent { get; set; }

    protected override void OnInitialized() => _dialogs = new DialogFactory(() => InvokeAsync(StateHasChanged));

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", Css("k-root"));
        b.OpenComponent<CascadingValue<DialogFactory>>(2);
        b.AddComponentParameter(3, "Value", _dialogs);
        b.AddComponentParameter(4, "IsFixed", true);
        b.AddComponentParameter(5, "ChildContent", ChildContent);
        b.CloseComponent();
        if (_dialogs.Alert is { } alert)
        {
            b.OpenComponent<TelerikDialog>(6);
            b.AddComponentParameter(7, "Visible", true);
            b.AddComponentParameter(8, "Title", alert.Title);
            b.AddComponentParameter(9, "ShowCloseButton", false);
            b.AddComponentParameter(10, "DialogContent", (RenderFragment)(c => c.AddContent(0, alert.Text)));
            b.AddComponentParameter(11, "DialogButtons", (RenderFragment)(c =>
            {
                c.OpenElement(0, "button");
                c.AddAttribute(1, "class", "k-button k-button-solid-primary");
                c.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _dialogs.CloseAlert()));
                c.AddContent(3, "OK");
                c.CloseElement();
            }));
            b.CloseComponent();
        }
        b.CloseElement();
    }
}

/// <summary>
/// The predefined dialogs (Telerik.Blazor.DialogFactory) the root component cascades; an alert shows until OK.
/// </summary>
public class DialogFactory
{
    private readonly Func<Task> _refresh;
    private TaskCompletionSource _closed;

    internal DialogFactory(Func<Task> refresh) => _refresh = refresh;

    internal (string Text, string Title)? Alert { get; private set; }

    public async Task AlertAsync(string text, string title = null)
    {
        _closed = new TaskCompletionSource();
        Alert = (text, title);
        await _refresh();
        await _closed.Task;
    }

    internal void CloseAlert()
    {
        Alert = null;
        _closed?.TrySetResult();
    }
}

internal static class IconRenderer
{
    /// <summary>Draws an icon given as ISvgIcon, FontIcon or CSS class string.</summary>
    public static void Render(RenderTreeBuilder b, object icon, string extraClass = null)
    {
        b.OpenRegion(0);
        switch (icon)
        {
            case ISvgIcon svg:
                b.OpenElement(0, "span");
                b.AddAttribute(1, "class", ("k-icon k-svg-icon k-svg-i-" + svg.Name + " " + extraClass).Trim());
                b.OpenElement(2, "svg");
                b.AddAttribute(3, "viewBox", svg.ViewBox ?? "0 0 24 24");
                b.AddAttribute(4, "width", "1em");
                b.AddAttribute(5, "height", "1em");
                b.AddAttribute(6, "fill", "currentColor");
                b.AddMarkupContent(7, svg.Content);
                b.CloseElement();
                b.CloseElement();
                break;
            case FontIcon font:
                b.OpenElement(10, "span");
                b.AddAttribute(11, "class", ("k-icon k-font-icon k-i-" + font.ToCssName() + " " + extraClass).Trim());
                b.AddAttribute(12, "aria-hidden", "true");
                b.AddContent(13, font.ToGlyph());
                b.CloseElement();
                break;
            case string css when css.Length > 0:
                b.OpenElement(20, "span");
                b.AddAttribute(21, "class", ("k-icon " + css + " " + extraClass).Trim());
                b.CloseElement();
                break;
        }
        b.CloseRegion();
    }
}

public class TelerikFontIcon : TelerikComponentBase
{
    [Parameter] public FontIcon? Icon { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        if (Icon.HasValue) IconRenderer.Render(b, Icon.Value, Css(null));
    }
}

public class TelerikSvgIcon : TelerikComponentBase
{
    [Parameter] public ISvgIcon Icon { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b) => IconRenderer.Render(b, Icon, Css(null));
}

public class TelerikButton : TelerikComponentBase
{
    [Parameter] public RenderFragment ChildContent { get; set; }
    [Parameter] public object Icon { get; set; }
    [Parameter] public bool Enabled { get; set; } = true;
    [Parameter] public string ThemeColor { get; set; }
    [Parameter] public ButtonType ButtonType { get; set; } = ButtonType.Submit;
    [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "button");
        b.AddMultipleAttributes(1, OtherAttributes);
        b.AddAttribute(2, "type", ButtonType.ToString().ToLowerInvariant());
        b.AddAttribute(3, "class", Css("k-button" + (ThemeColor != null ? " k-button-solid-" + ThemeColor : "")));
        b.AddAttribute(4, "style", Style());
        b.AddAttribute(5, "id", Id);
        b.AddAttribute(7, "disabled", !Enabled);
        b.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => Enabled ? OnClick.InvokeAsync(e) : Task.CompletedTask));
        IconRenderer.Render(b, Icon);
        b.AddContent(9, ChildContent);
        b.CloseElement();
    }
}

public class TelerikLoader : TelerikComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "span");
        b.AddMultipleAttributes(1, OtherAttributes);
        b.AddAttribute(2, "class", Css("k-loader"));
        b.AddAttribute(3, "role", "progressbar");
        // A plain ellipsis takes the place of the animated indicator that Telerik draws.
        b.AddContent(4, "\u2026");
        b.CloseElement();
    }
}

public class TelerikLoaderContainer : TelerikComponentBase
{
    [Parameter] public bool Visible { get; set; } = true;
    [Parameter] public string Text { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        if (!Visible) return;
        b.OpenElement(0, "div");
        b.AddMultipleAttributes(1, OtherAttributes);
        b.AddAttribute(2, "class", Css("k-loader-container"));
        b.AddAttribute(3, "style", Style("position:absolute;inset:0;display:flex;align-items:center;justify-content:center;z-index:100"));
        b.OpenElement(5, "span");
        b.AddAttribute(6, "class", "k-loader-container-label");
        b.AddContent(7, Text ?? Msg("Loader_Loading", "Loading\u2026"));
        b.CloseElement();
        b.CloseElement();
    }
}

public class NotificationModel
{
    public string Text { get; set; }
    public string ThemeColor { get; set; }
    public bool ShowIcon { get; set; } = true;
}

public class TelerikNotification : TelerikComponentBase
{
    private const int CloseAfterMs = 5000;
    private readonly List<NotificationModel> _shown = new();

    /// <summary>
    /// AnimationType is accepted but never used here, whereas Telerik animates the notification
    /// with it.
    /// </summary>
    [Parameter] public AnimationType AnimationType { get; set; }

    /// <summary>Shows a message; it closes after 5 seconds or when clicked.</summary>
    public void Show(NotificationModel model)
    {
        _shown.Add(model);
        InvokeAsync(StateHasChanged);
        _ = Task.Delay(CloseAfterMs).ContinueWith(_ => InvokeAsync(() => Hide(model)));
    }

    private void Hide(NotificationModel model)
    {
        if (_shown.Remove(model)) StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", Css("k-notification-group"));
        b.AddAttribute(2, "style", "position:fixed;right:1rem;bottom:1rem;z-index:1000;display:flex;flex-direction:column;gap:.5rem");
        foreach (var m in _shown.ToList())
        {
            b.OpenElement(3, "div");
            b.SetKey(m);
            b.AddAttribute(4, "class", "k-notification" + (m.ThemeColor != null ? " k-notification-" + m.ThemeColor : ""));
            b.AddAttribute(5, "role", "alert");
            // A click anywhere on the notification closes it. No icon or close button is drawn, so
            // ShowIcon has no effect here, unlike in Telerik.
            b.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Hide(m)));
            b.AddContent(7, m.Text);
            b.CloseElement();
        }
        b.CloseElement();
    }
}
