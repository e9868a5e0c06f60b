/*
 * Serializes a placard's added, edited or removed details to JSON and publishes them on a separate
 * known MQTT topic for each change. The returned task is the publish call itself.
 */
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Placards;

/// <summary>
/// Tells the other clients of the TM server that a placard changed, on the topics the desktop
/// client publishes them on.
/// </summary>
public static class PlacardsPublisher
{
    /// <summary>
    /// A null index is sent as a JSON null.
    /// </summary>
    public static Task PublishAdded(IOikDataApi api, Guid id, int typeId, int? index, string comment, string equipmentName)
        => api.MqttPublish(MqttKnownTopic.PlacardAdded, JsonConvert.SerializeObject(new MqttPlacardAddedDto
        {
            Id = id, TypeId = typeId, Index = index, Comment = comment, EquipmentName = equipmentName
        }));

    /// <summary>
    /// An edit carries only the new index and comment with the equipment name. The type id is not
    /// sent again.
    /// </summary>
    public static Task PublishEdited(IOikDataApi api, Guid id, int? newIndex, string newComment, string equipmentName)
        => api.MqttPublish(MqttKnownTopic.PlacardEdited, JsonConvert.SerializeObject(new MqttPlacardEditedDto
        {
            Id = id, NewIndex = newIndex, NewComment = newComment, EquipmentName = equipmentName
        }));

    /// <summary>
    /// A removal sends only the placard id and its equipment name.
    /// </summary>
    public static Task PublishRemoved(IOikDataApi api, Guid id, string equipmentName)
        => api.MqttPublish(MqttKnownTopic.PlacardRemoved, JsonConvert.SerializeObject(new MqttPlacardRemovedDto
        {
            Id = id, EquipmentName = equipmentName
        }));
}
