using Belbeno.Oik.Tm.Interfaces;
using Xunit;

namespace Belbeno.Oik.Tests;

/// <summary>
/// Publisher and subscriber in different parts name one topic differently; both names must be one
/// subscription id, or the message never reaches the subscriber.
/// </summary>
public class TmMqttTopicTests
{
    [Theory]
    // desktop client publishes, logger subscribes
    [InlineData(MqttKnownTopic.BindingAdded, MqttKnownTopic.BindingInsert)]
    [InlineData(MqttKnownTopic.BindingTmAddrChanged, MqttKnownTopic.BindingChangeAddress)]
    [InlineData(MqttKnownTopic.BindingRemovedForModus, MqttKnownTopic.BindingFromModusDelete)]
    [InlineData(MqttKnownTopic.DocumentCreated, MqttKnownTopic.Document_Create)]
    [InlineData(MqttKnownTopic.DocumentAllSchemesDeletedBeforeModusConvert, MqttKnownTopic.Document_DeleteAllSchemesBeforeModusConvert)]
    [InlineData(MqttKnownTopic.PlacardAdded, MqttKnownTopic.PlacardAdd)]
    [InlineData(MqttKnownTopic.PlacardRemoved, MqttKnownTopic.Placard_Remove)]
    [InlineData(MqttKnownTopic.PortableGroundPermitted, MqttKnownTopic.PortableGround_Permit)]
    [InlineData(MqttKnownTopic.OperjTemplateDeleted, MqttKnownTopic.OperTemplate_Remove)]
    [InlineData(MqttKnownTopic.TmTagEventsBlockedTemporarily, MqttKnownTopic.TmTagBlockEvents)]
    [InlineData(MqttKnownTopic.TmTagSetBackdateManually, MqttKnownTopic.TmTagSetBackdate)]
    [InlineData(MqttKnownTopic.TmEventNotes, MqttKnownTopic.Events_TmEventNotes)]
    [InlineData(MqttKnownTopic.SettingsUserEventMonitoringEdited, MqttKnownTopic.UserEventMonitoringEdit)]
    // desktop client publishes, topology service subscribes
    [InlineData(MqttKnownTopic.PlacardAdded, MqttKnownTopic.ITopoPlacardAdded)]
    [InlineData(MqttKnownTopic.PortableGroundForbidden, MqttKnownTopic.ITopoPortableGroundForbidden)]
    [InlineData(MqttKnownTopic.ClientReqTopologyEquipmentStates, MqttKnownTopic.ITopoGetEquipmentStatusRequest)]
    [InlineData(MqttKnownTopic.ClientReqTopologyEquipmentTraces, MqttKnownTopic.ITopoTraceRequest)]
    [InlineData(MqttKnownTopic.ClientReqTopologyGroundSources, MqttKnownTopic.ITopoGetGroundSources)]
    // topology service publishes, desktop and web clients subscribe
    [InlineData(MqttKnownTopic.ITopoChangedAll, MqttKnownTopic.TopologyAllRelatedDataChanged)]
    [InlineData(MqttKnownTopic.ITopoChangedSome, MqttKnownTopic.TobListRemoved)]
    [InlineData(MqttKnownTopic.ITopoChangedSome, MqttKnownTopic.TopologyChangeSome)]
    // logger publishes, desktop client subscribes
    [InlineData(MqttKnownTopic.LogItem, MqttKnownTopic.TmTaggedEventInsertedUserActionLog)]
    public void PublisherAndSubscriberNamesMeet(MqttKnownTopic published, MqttKnownTopic subscribed)
    {
        Assert.Equal((uint)published, (uint)subscribed);
        Assert.Equal(published.GetTopicName(), subscribed.GetTopicName());
    }

    [Fact]
    public void LoggerHandlerTopicsStayDistinct()
    {
        // The logger keys its handlers by topic; the two permit handlers must not collide.
        Assert.NotEqual(MqttKnownTopic.PermitPortableGround, MqttKnownTopic.PortableGround_Permit);
        // The desktop client switches on both notes topics and the notes log topic.
        Assert.NotEqual(MqttKnownTopic.UserActionNotesLog, MqttKnownTopic.UserActionNotes);
    }
}
