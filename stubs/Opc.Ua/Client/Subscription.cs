// Stand-in for Opc.Ua.Client.Subscription, MonitoredItem and their notification event (OPC Foundation UA stack):
// a subscription on the server whose monitored items report their data changes to the client.

using System.Text.Json.Nodes;

namespace Opc.Ua.Client;

public class MonitoredItemNotificationEventArgs : EventArgs
{
    public object NotificationValue { get; }

    public MonitoredItemNotificationEventArgs(object notificationValue) => NotificationValue = notificationValue;
}

public delegate void MonitoredItemNotificationEventHandler(MonitoredItem monitoredItem, MonitoredItemNotificationEventArgs e);

public class MonitoredItem
{
    private static uint _lastHandle;

    public uint ClientHandle { get; } = Interlocked.Increment(ref _lastHandle);
    public NodeId StartNodeId { get; set; }
    public uint AttributeId { get; set; } = Attributes.Value;
    public string DisplayName { get; set; }
    public int SamplingInterval { get; set; } = -1;
    public uint QueueSize { get; set; } = 1;
    public bool DiscardOldest { get; set; } = true;
    public MonitoringMode MonitoringMode { get; set; } = MonitoringMode.Reporting;
    public Subscription Subscription { get; internal set; }
    public event MonitoredItemNotificationEventHandler Notification;

    public MonitoredItem()
    {
    }

    /// <summary>A new item with the settings of a template.</summary>
    public MonitoredItem(MonitoredItem template)
    {
        StartNodeId = template.StartNodeId;
        AttributeId = template.AttributeId;
        DisplayName = template.DisplayName;
        SamplingInterval = template.SamplingInterval;
        QueueSize = template.QueueSize;
        DiscardOldest = template.DiscardOldest;
        MonitoringMode = template.MonitoringMode;
    }

    internal void OnNotification(DataValue value)
        => Notification?.Invoke(this, new MonitoredItemNotificationEventArgs(
            new MonitoredItemNotification { ClientHandle = ClientHandle, Value = value }));
}

public class Subscription : IDisposable
{
    private readonly List<MonitoredItem> _items = [];
    private readonly HashSet<MonitoredItem> _created = [];

    public uint Id { get; private set; }
    public Session Session { get; internal set; }
    public string DisplayName { get; set; }
    public bool PublishingEnabled { get; set; }
    public int PublishingInterval { get; set; }
    public uint LifetimeCount { get; set; }
    public uint MinLifetimeInterval { get; set; }
    public MonitoredItem DefaultItem { get; } = new();
    public bool Created => Id != 0;

    public Subscription()
    {
    }

    /// <summary>A new subscription with the settings of a template.</summary>
    public Subscription(Subscription template)
    {
        DisplayName = template.DisplayName;
        PublishingEnabled = template.PublishingEnabled;
        PublishingInterval = template.PublishingInterval;
        LifetimeCount = template.LifetimeCount;
        MinLifetimeInterval = template.MinLifetimeInterval;
        DefaultItem = new MonitoredItem(template.DefaultItem);
    }

    /// <summary>Creates the subscription on the server of its session.</summary>
    public void Create()
    {
        if (Session == null)
            throw new ServiceResultException(StatusCodes.BadNotConnected, "subscription has no session");
        // Only the name, the publishing flag and the interval are sent. LifetimeCount and
        // MinLifetimeInterval never reach the server, unlike with the library's Create.
        Id = (uint)Session.Call("createsubscription", new JsonObject
        {
            ["name"] = DisplayName, ["publishingEnabled"] = PublishingEnabled, ["interval"] = PublishingInterval,
        })["subscription"]!;
    }

    public void AddItem(MonitoredItem monitoredItem)
    {
        monitoredItem.Subscription = this;
        _items.Add(monitoredItem);
    }

    /// <summary>
    /// Creates the items added since the last call on the server; each then reports its current value and every
    /// change.
    /// </summary>
    public void ApplyChanges()
    {
        if (!Created)
            throw new ServiceResultException(StatusCodes.BadNotConnected, "subscription not created");
        // Only newly added items are created, each with its node and monitoring mode. AttributeId,
        // SamplingInterval, QueueSize and DiscardOldest are not sent, and items are never modified
        // or deleted here, as the library's ApplyChanges does.
        var added = _items.Where(i => !_created.Contains(i)).ToList();
        if (added.Count == 0) return;
        var items = new JsonArray();
        foreach (var item in added)
            items.Add(new JsonObject
            {
                ["handle"] = item.ClientHandle, ["node"] = item.StartNodeId.ToString(),
                ["reporting"] = item.MonitoringMode == MonitoringMode.Reporting,
            });
        Session.Call("monitor", new JsonObject { ["subscription"] = Id, ["items"] = items });
        foreach (var item in added) _created.Add(item);
    }

    internal void OnDataChange(uint handle, DataValue value)
    {
        if (!PublishingEnabled) return;
        _items.FirstOrDefault(i => i.ClientHandle == handle)?.OnNotification(value);
    }

    public void Dispose()
    {
        try
        {
            if (Created && Session is { Connected: true })
                Session.Call("deletesubscription", new JsonObject { ["subscription"] = Id });
        }
        catch (ServiceResultException)
        {
        }
        Id = 0;
    }
}
