/*
 * Defines the messages passed over the event bus: notification events with no data or a few
 * values, batches of TMS and Delta trace lines, and dialog models. Each dialog model carries
 * get-only texts to show and settable fields (IsConfirmed, Value, SelectedIdx, ExtraToggleValue)
 * that can hold the user's answer on the same object. EventBusHandlerContainer pairs a handler
 * with its context, and as a record two containers compare equal when both parts match.
 */
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Webadmin.Models;

/// <summary>Base of every message of the event bus.</summary>
public abstract class EventBusMessage
{
}

/// <summary>A subscribed handler and the context it runs in; equal by both.</summary>
public sealed record EventBusHandlerContainer(object Handler, HandlerContext Context);

/// <summary>
/// A short text shown to the user, with a severity from ToastType.
/// </summary>
public class ToastEvent : EventBusMessage
{
    public enum ToastType
    {
        Message,
        Warning,
        Error,
    }

    public ToastEvent(string text, ToastType type)
    {
        Text = text;
        Type = type;
    }

    public string Text { get; }
    public ToastType Type { get; }
}

/// <summary>
/// These notification events carry no data; a subscriber learns only that the named state changed
/// and must read the new state from its own source.
/// </summary>
public class WindowResizedEvent : EventBusMessage;

public class AuthStateChanged : EventBusMessage;

public class MasterServiceStateChanged : EventBusMessage;

public class TmConfigurationChanged : EventBusMessage;

public class TmEventAcked : EventBusMessage;

/// <summary>
/// Cid is the connection id the state refers to, and IsConnected is its state after the change.
/// </summary>
public class TmsConnectionStateChanged(int cid, bool isConnected) : EventBusMessage
{
    public int Cid { get; } = cid;
    public bool IsConnected { get; } = isConnected;
}

/// <summary>
/// Not an event itself: one trace line, sent in batches by TmsTraceMessageEvent.
/// </summary>
public record TmsTraceMessage(TmTraceTypes Type, string Text);

public class TmsTraceMessageEvent(IEnumerable<TmsTraceMessage> messages) : EventBusMessage
{
    public IEnumerable<TmsTraceMessage> Messages { get; } = messages;
}

/// <summary>
/// One Delta trace line; Time and Binary are kept as the text to show.
/// </summary>
public record DeltaTraceMessage(DeltaTraceMessageTypes Type, string Time, string Message, string Binary);

public class DeltaTraceMessageEvent(IEnumerable<DeltaTraceMessage> messages) : EventBusMessage
{
    public IEnumerable<DeltaTraceMessage> Messages { get; } = messages;
}

/// <summary>
/// The button text defaults to "OK" when the caller passes none.
/// </summary>
public class AlertDialogModel(string content, string okButtonContent = "OK") : EventBusMessage
{
    public string Content { get; } = content;
    public string OkButtonContent { get; } = okButtonContent;
    /// <summary>Further lines shown under the text.</summary>
    public List<string> ExtraContent { get; } = new();
}

public class ConfirmDialogModel(string title, string okButtonContent, string content = "") : EventBusMessage
{
    public string Title { get; } = title;
    public string OkButtonContent { get; } = okButtonContent;
    public string Content { get; } = content;
    /// <summary>Text of an extra switch in the dialog; none when empty.</summary>
    public string ExtraToggleText { get; init; } = string.Empty;
    /// <summary>Further lines shown under the text.</summary>
    public List<string> ExtraContent { get; } = new();
    /// <summary>
    /// Settable, unlike the texts, so the answer can be written back into the same object; both
    /// start false.
    /// </summary>
    public bool ExtraToggleValue { get; set; }
    public bool IsConfirmed { get; set; }
}

public class PromptDialogModel(string title, string okButtonContent, string value = "",
    PromptDialogModel.PromptType type = PromptDialogModel.PromptType.Text) : EventBusMessage
{
    /// <summary>
    /// How the entered value is edited; Value stays a string for all three kinds.
    /// </summary>
    public enum PromptType
    {
        Text,
        Number,
        Password,
    }

    public string Title { get; } = title;
    public string OkButtonContent { get; } = okButtonContent;
    public PromptType Type { get; } = type;
    public string Value { get; set; } = value;
    public bool IsConfirmed { get; set; }
}

public class SelectDialogModel(string content, string okButtonContent, List<string> items) : EventBusMessage
{
    public string Content { get; } = content;
    public string OkButtonContent { get; } = okButtonContent;
    public List<string> Items { get; } = items;
    /// <summary>
    /// Index into Items of the chosen entry; it starts at -1, outside the indices of Items, so no
    /// entry is chosen at first.
    /// </summary>
    public int SelectedIdx { get; set; } = -1;
    public bool IsConfirmed { get; set; }
}
