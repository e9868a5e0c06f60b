using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme;

/// <summary>
/// An element that shows a text: its own, or its main analog's or accumulator's value, coloured
/// by the value's state. The text is laid out by Resize, which runs after every change.
/// </summary>
public abstract class AnalogElement : Element, IAnalogElement, IResizableElement
{
    public string MainText { get; set; } = string.Empty;

    public abstract void UpdateText();

    public abstract void Resize();

    public void UpdateColorIfChanged(SKColor newColor)
    {
        if (Color == newColor)
            return;

        Color = newColor;
        Resize();
    }

    protected void UpdateTextIfChanged(string text)
    {
        if (MainText == text)
            return;

        MainText = text;
        Resize();
    }

    /// <summary>
    /// Unreliable outranks alarm level 4 (alarm), which outranks level 3 (warning); otherwise the
    /// default colour comes back.
    /// </summary>
    protected void UpdateColorBasedOnAnalog()
    {
        var color = MainTmAnalog!.IsUnreliable ? Draw.ColorAnalogIsUnreliable
            : MainTmAnalog.IsAlarmLevel4 ? Draw.ColorAnalogIsAlarm
            : MainTmAnalog.IsAlarmLevel3 ? Draw.ColorAnalogIsWarning
            : ColorDefault;
        UpdateColorIfChanged(color);
    }

    protected void UpdateColorBasedOnAccum()
    {
        UpdateColorIfChanged(MainTmAccum!.IsUnreliable ? Draw.ColorAnalogIsUnreliable : ColorDefault);
    }
}
