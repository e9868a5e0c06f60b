/*
 * Renders a TmEvent as one trimmed line of text. Setting the dependency property runs a change
 * callback that rebuilds Text from the event's fields.
 */
using System.Windows;
using System.Windows.Controls;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Events.Widgets.Common;

/// <summary>
/// One event of a tile's list as a single line of text: time, address, text and state.
/// </summary>
public class TextOnlyTmMessagePresentationControl : TextBlock
{
    /// <summary>
    /// The callback runs on each change of value, null included, so Text follows the current event.
    /// </summary>
    public static readonly DependencyProperty TmEventProperty = DependencyProperty.Register(
        nameof(TmEvent), typeof(TmEvent), typeof(TextOnlyTmMessagePresentationControl),
        new PropertyMetadata(null, (d, _) => ((TextOnlyTmMessagePresentationControl)d).UpdateText()));

    public TmEvent TmEvent
    {
        get => (TmEvent)GetValue(TmEventProperty);
        set => SetValue(TmEventProperty, value);
    }

    public TextOnlyTmMessagePresentationControl()
    {
        TextTrimming = TextTrimming.CharacterEllipsis;
    }

    private void UpdateText()
    {
        var ev = TmEvent;
        // Null or empty parts are dropped before joining. An event without a time gives "addr text
        // state" with no doubled space, and no event gives empty text.
        Text = ev == null
            ? string.Empty
            : string.Join(" ", new[] { ev.Time?.ToString("HH:mm:ss"), ev.TmAddrString, ev.Text, ev.StateString }
                                   .Where(s => !string.IsNullOrEmpty(s)));
    }
}
