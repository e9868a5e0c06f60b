/*
 * Defines the messages passed over the application's event bus, all derived from EventBusMessage.
 * Dialog models carry their texts in get-only properties set by the constructors. Settable fields
 * such as IsConfirmed, Value, SelectedIdx or ExtraToggleValue can carry the user's answer back on
 * the same instance. The remaining types are signals with small or no payloads: clock ticks, blink
 * phase, data changes, toasts, page context, server and authorization state, tag tree edits, chart
 * updates and window resizes.
 */
using Belbeno.Oik.Web.ClientX.Models.Documents;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Util;

namespace Belbeno.Oik.Web.ClientX.Models;

#region Dialogs

public class AlertDialogModel : EventBusMessage
{
    public string Content { get; }
    /// <summary>
    /// Starts empty. The property is get-only but the list is not, so callers append extra lines
    /// after construction.
    /// </summary>
    public List<string> ExtraContent { get; } = new();
    public string OkButtonContent { get; }

    public AlertDialogModel(string content, string okButtonContent = "OK")
    {
        Content = content;
        OkButtonContent = okButtonContent;
    }
}

public class ConfirmDialogModel : EventBusMessage
{
    public string Content { get; }
    public List<string> ExtraContent { get; } = new();
    /// <summary>
    /// Stays empty with the two-argument constructor, so only the four-argument constructor
    /// supplies toggle text.
    /// </summary>
    public string ExtraToggleContent { get; } = string.Empty;
    public string OkButtonContent { get; }

    public bool IsConfirmed { get; set; }
    public bool ExtraToggleValue { get; set; }

    public ConfirmDialogModel(string content, string okButtonContent)
    {
        Content = content;
        OkButtonContent = okButtonContent;
    }

    public ConfirmDialogModel(string content, string okButtonContent, string extraToggleContent, bool defaultExtraToggleValue)
        : this(content, okButtonContent)
    {
        ExtraToggleContent = extraToggleContent;
        ExtraToggleValue = defaultExtraToggleValue;
    }
}

public class PromptDialogModel : EventBusMessage
{
    public enum PromptType
    {
        Numeric,
        String,
        Password
    }

    /// <summary>
    /// Starts empty rather than at DefaultValue; the prefill and the entered value are kept in
    /// separate fields.
    /// </summary>
    public string Value { get; set; } = string.Empty;
    public string Content { get; }
    public string ExtraToggleContent { get; } = string.Empty;
    public string OkButtonContent { get; }
    public string DefaultValue { get; }

    public bool IsConfirmed { get; set; }
    public bool ExtraToggleValue { get; set; }

    public PromptType Type { get; set; }

    public PromptDialogModel(string content, string okButtonContent, string defaultValue, 
        PromptType promptType = PromptType.Numeric)
    {
        Content = content;
        OkButtonContent = okButtonContent;
        DefaultValue = defaultValue;
        Type = promptType;
    }

    /// <summary>
    /// Chains to the main constructor, so toggle prompts are Numeric unless Type is changed
    /// afterwards.
    /// </summary>
    public PromptDialogModel(string content, string okButtonContent, string defaultValue, 
        string extraToggleContent, bool defaultExtraToggleValue)
        : this(content, okButtonContent, defaultValue)
    {
        ExtraToggleContent = extraToggleContent;
        ExtraToggleValue = defaultExtraToggleValue;
    }
}

public class PromptDateTimeDialogModel : EventBusMessage
{
    public string Content { get; }
    public string OkButtonContent { get; }
    public DateTime DefaultValue { get; }

    public bool IsConfirmed { get; set; }
    public DateTime Value { get; set; }

    public PromptDateTimeDialogModel(string content, string okButtonContent, DateTime? defaultValue = null)
    {
        Content = content;
        OkButtonContent = okButtonContent;        
        // A null default is replaced by local time taken at construction, not when the dialog
        // opens. Value itself starts at DateTime.MinValue.
        DefaultValue = defaultValue ?? DateTime.Now;
    }
}

public class SelectDialogModel : EventBusMessage
{
    public string Content { get; }
    public List<string> Items { get; } = new();
    public string OkButtonContent { get; }

    public bool IsConfirmed { get; set; }
    /// <summary>
    /// Index into Items. It starts at 0, the first entry, even when Items is empty.
    /// </summary>
    public int SelectedIdx { get; set; }

    public SelectDialogModel(string content, string okButtonContent, IEnumerable<string> items)
    {
        Content = content;
        OkButtonContent = okButtonContent;        
        // Copies the items into the model's own list, so later changes to the source sequence do
        // not affect it.
        Items.AddRange(items);
    }
}

#endregion


public class ComponentDialogModel : EventBusMessage
{
    public Type ComponentType { get; }
    public Dictionary<string, object?> Parameters { get; } = new();
    
    public ComponentDialogModel(Type componentType, Dictionary<string, object?>? parameters = null)
    {
        ComponentType = componentType;

        // Null or empty input leaves Parameters as a fresh empty dictionary, so it is never null.
        if (parameters is not null && parameters.Count > 0)
        {
            Parameters.AddRange(parameters);
        }
    }
}

public class DocumentDialogModel : EventBusMessage
{
    public DocumentType DocType { get; }
    public Guid DocId { get; }

    public DocumentDialogModel(DocumentType docType, Guid docId)
    {
        DocType = docType;
        DocId = docId;
    }
}

/// <summary>
/// Common base with no members; messages differ only by their concrete type and payload.
/// </summary>
public class EventBusMessage() { }
public class ClockEvent : EventBusMessage { }
public class BlinkEvent(bool isBlinkPhaseOn) : EventBusMessage
{
    public bool IsBlinkPhaseOn { get; } = isBlinkPhaseOn;
}
public class TopologyChangedEvent : EventBusMessage { }
public class PlacardsChangedEvent : EventBusMessage { }
public class AlertsChangedEvent : EventBusMessage { }
public class AlertsDigestChangedEvent : EventBusMessage { }

/// <summary> Show toast </summary>
public class ToastEvent(string text, bool isError = false) : EventBusMessage
{
    public string Text { get; } = text;
    public bool IsError { get; } = isError;
}
/// <summary> Set page context </summary>
public class PageContextEvent(PageContext context) : EventBusMessage
{
    public PageContext Context { get; } = context;
}

/// <summary> Authorization problem </summary>
public class AuthorizationProblemEvent : EventBusMessage
{
    public AuthorizationProblemEvent() : base() { }
}

/// <summary> Server problem </summary>
public class ServerProblemEvent : EventBusMessage { }

/// <summary> Reconnect to server required </summary>
public class ServerReconnectEvent : EventBusMessage { }

/// <summary> Server availability changed </summary>
public class ServerConnectionChangedEvent(bool isConnected) : EventBusMessage
{
    public bool IsConnected { get; } = isConnected;
}

/// <summary> Add tag to TmTree </summary>
public class TmTreeAddTagEvent : EventBusMessage
{
    public TmTag TmTag { get; }
    /// <summary>
    /// Both tag tree events carry the tag object itself rather than an identifier.
    /// </summary>
    public TmTreeAddTagEvent(TmTag tag) : base()
    {
        TmTag = tag;
    }
}

/// <summary> Remove tag from TmTree </summary>
public class TmTreeRemoveTagEvent : EventBusMessage
{
    public TmTag TmTag { get; }
    public TmTreeRemoveTagEvent(TmTag tag) : base()
    {
        TmTag = tag;
    }
}

public class ChartUpdateEvent : EventBusMessage { }

public class WindowResizedEvent : EventBusMessage { }
