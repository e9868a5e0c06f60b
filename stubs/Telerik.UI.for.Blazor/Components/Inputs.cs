// Stand-in for Telerik UI for Blazor: the input components (check box, text box, numeric text box, date-time
// picker, drop-down list) as plain HTML inputs that bind their value both ways (Value/ValueChanged) and fire
// OnChange.
using System.Globalization;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Telerik.DataSource;

namespace Telerik.Blazor.Components;

/// <summary>
/// Renders each input as a native HTML element. Its change event stores the value, raises
/// ValueChanged, notifies a cascading EditContext and then raises OnChange, in that order. In
/// Telerik, OnChange waits for Enter or blur, but here it fires on the same event as ValueChanged.
/// </summary>
public abstract class TelerikInputBase<TValue> : TelerikComponentBase
{
    [CascadingParameter] private EditContext EditContext { get; set; }

    [Parameter] public TValue Value { get; set; }
    [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
    [Parameter] public Expression<Func<TValue>> ValueExpression { get; set; }
    [Parameter] public EventCallback<object> OnChange { get; set; }
    [Parameter] public bool Enabled { get; set; } = true;
    [Parameter] public string Placeholder { get; set; }
    [Parameter] public string Title { get; set; }
    [Parameter] public string Name { get; set; }

    protected ElementReference Element;

    public ValueTask FocusAsync() => Element.FocusAsync();

    protected async Task SetValue(TValue value)
    {
        Value = value;
        await ValueChanged.InvokeAsync(value);
        if (ValueExpression != null && EditContext != null)
            EditContext.NotifyFieldChanged(FieldIdentifier.Create(ValueExpression));
        await OnChange.InvokeAsync(value);
    }

    protected static TValue Convert(object raw)
    {
        var s = raw as string ?? System.Convert.ToString(raw, CultureInfo.InvariantCulture);
        var t = Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue);
        if (string.IsNullOrEmpty(s)) return default;
        if (t == typeof(string)) return (TValue)(object)s;
        if (t == typeof(DateTime)) return (TValue)(object)DateTime.Parse(s, CultureInfo.InvariantCulture);
        if (t == typeof(DateTimeOffset)) return (TValue)(object)DateTimeOffset.Parse(s, CultureInfo.InvariantCulture);
        if (t.IsEnum) return (TValue)Enum.Parse(t, s);
        return (TValue)System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
    }

    protected void OpenInput(RenderTreeBuilder b, string tag, string css)
    {
        b.OpenElement(0, tag);
        b.AddMultipleAttributes(1, OtherAttributes);
        b.AddAttribute(2, "class", Css(css));
        b.AddAttribute(3, "style", Style());
        b.AddAttribute(4, "id", Id);
        b.AddAttribute(5, "name", Name);
        b.AddAttribute(6, "title", Title);
        b.AddAttribute(7, "placeholder", Placeholder);
        b.AddAttribute(8, "disabled", !Enabled);
    }
}

public class TelerikCheckBox<TValue> : TelerikInputBase<TValue>
{
    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        OpenInput(b, "input", "k-checkbox");
        b.AddAttribute(10, "type", "checkbox");
        b.AddAttribute(11, "checked", Value is true);
        b.AddAttribute(12, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetValue(Convert(e.Value is true ? "true" : "false"))));
        b.AddElementReferenceCapture(13, e => Element = e);
        b.CloseElement();
    }
}

public class TelerikTextBox : TelerikInputBase<string>
{
    [Parameter] public bool Password { get; set; }
    [Parameter] public string AutoComplete { get; set; }
    [Parameter] public int DebounceDelay { get; set; } = 150;

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        OpenInput(b, "input", "k-textbox k-input");
        b.AddAttribute(10, "type", Password ? "password" : "text");
        b.AddAttribute(11, "autocomplete", AutoComplete);
        b.AddAttribute(12, "value", Value);
        // Fires on every keystroke with no debounce, so DebounceDelay has no effect, unlike
        // Telerik, which delays ValueChanged by that many milliseconds.
        b.AddAttribute(13, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetValue(e.Value as string)));
        b.AddElementReferenceCapture(14, e => Element = e);
        b.CloseElement();
    }
}

public class TelerikNumericTextBox<TValue> : TelerikInputBase<TValue>
{
    /// <summary>
    /// Not used when rendering. The native number input shows the raw invariant value, whereas
    /// Telerik formats the displayed number.
    /// </summary>
    [Parameter] public string Format { get; set; }

    private static string Inv(object v) => v == null ? null : System.Convert.ToString(v, CultureInfo.InvariantCulture);

    private async Task Changed(string text)
    {
        TValue v;
        try { v = Convert(text); }
        catch (Exception ex) when (ex is FormatException or OverflowException or InvalidCastException) { return; }
        await SetValue(v);
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        OpenInput(b, "input", "k-numerictextbox k-input");
        b.AddAttribute(10, "type", "number");
        b.AddAttribute(11, "value", Inv(Value));
        b.AddAttribute(14, "step", "any");
        b.AddAttribute(15, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Changed(e.Value as string)));
        b.AddElementReferenceCapture(16, e => Element = e);
        b.CloseElement();
    }
}

public class DateTimePickerOpenEventArgs : EventArgs { }
public class DateTimePickerCloseEventArgs : EventArgs { }

public class TelerikDateTimePicker<TValue> : TelerikInputBase<TValue>
{
    [Parameter] public string Format { get; set; }
    [Parameter] public AdaptiveMode AdaptiveMode { get; set; }
    [Parameter] public EventCallback<DateTimePickerOpenEventArgs> OnOpen { get; set; }
    [Parameter] public EventCallback<DateTimePickerCloseEventArgs> OnClose { get; set; }

    /// <summary>Opens the picker: focuses its input (which fires OnOpen).</summary>
    public void Open() => _ = Element.FocusAsync();

    private static string Iso(object v) => v switch
    {
        DateTime d => d.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
        DateTimeOffset o => o.LocalDateTime.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
        _ => null
    };

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        OpenInput(b, "input", "k-datetimepicker k-input");
        // A native datetime-local input takes the place of Telerik's calendar and time popup.
        // Format therefore only shapes the tooltip, and OnOpen and OnClose follow focus and blur.
        b.AddAttribute(10, "type", "datetime-local");
        b.AddAttribute(11, "step", "1");
        b.AddAttribute(12, "value", Iso(Value));
        b.AddAttribute(15, "title", Title ?? (Value is IFormattable f && Format != null ? f.ToString(Format, CultureInfo.CurrentCulture) : null));
        b.AddAttribute(16, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, async e =>
        {
            var s = e.Value as string;
            if (string.IsNullOrEmpty(s) && Nullable.GetUnderlyingType(typeof(TValue)) == null) return;
            await SetValue(Convert(s));
        }));
        b.AddAttribute(17, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, () => OnOpen.InvokeAsync(new DateTimePickerOpenEventArgs())));
        b.AddAttribute(18, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, () => OnClose.InvokeAsync(new DateTimePickerCloseEventArgs())));
        b.AddElementReferenceCapture(19, e => Element = e);
        b.CloseElement();
    }
}

public class DropDownListPopupSettings : ComponentBase
{
    [Parameter] public string Height { get; set; }
    /// <summary>
    /// Renders nothing and never reads Height, whereas in Telerik these settings size the
    /// drop-down's popup.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder) { }
}

/// <summary>A select of Data items: the text from TextField, the value from ValueField (or the item itself).</summary>
public abstract class TelerikListInputBase<TItem, TValue> : TelerikInputBase<TValue>
{
    [Parameter] public IEnumerable<TItem> Data { get; set; }
    [Parameter] public string TextField { get; set; } = "Text";
    [Parameter] public string ValueField { get; set; } = "Value";
    /// <summary>
    /// Never read; Telerik shows a filter box in the popup when it is true.
    /// </summary>
    [Parameter] public bool Filterable { get; set; }

    protected object ItemValue(TItem item)
    {
        if (item is TValue) return item;
        return MemberAccess.Get(item, ValueField);
    }

    protected string ItemText(TItem item) =>
        item is string or ValueType && typeof(TItem) == typeof(TValue) ? FilterUtil.Format(item) : FilterUtil.Format(MemberAccess.Get(item, TextField));

    protected TValue ValueAt(int index)
    {
        var item = (Data ?? []).ElementAtOrDefault(index);
        var v = item == null ? null : ItemValue(item);
        return v is TValue t ? t : default;
    }

    protected void RenderOptions(RenderTreeBuilder b, int seq)
    {
        b.OpenRegion(seq);
        var i = 0;
        if (Value == null)
        {
            b.OpenElement(0, "option");
            b.AddAttribute(1, "value", "-1");
            b.AddAttribute(2, "selected", true);
            b.CloseElement();
        }
        foreach (var item in Data ?? [])
        {
            b.OpenElement(4, "option");
            b.AddAttribute(5, "value", i.ToString(CultureInfo.InvariantCulture));
            b.AddAttribute(6, "selected", Equals(ItemValue(item), Value));
            b.AddContent(7, ItemText(item));
            b.CloseElement();
            i++;
        }
        b.CloseRegion();
    }
}

public class TelerikDropDownList<TItem, TValue> : TelerikListInputBase<TItem, TValue>
{
    [Parameter] public RenderFragment DropDownListSettings { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        OpenInput(b, "select", "k-dropdownlist k-picker");
        b.AddAttribute(10, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
            int.TryParse(e.Value as string, out var i) && i >= 0 ? SetValue(ValueAt(i)) : SetValue(default)));
        b.AddElementReferenceCapture(11, e => Element = e);
        RenderOptions(b, 12);
        b.CloseElement();
    }
}
