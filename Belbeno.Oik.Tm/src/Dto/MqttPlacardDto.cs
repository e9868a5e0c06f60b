/*
 * Payloads for placards on equipment (added, edited, removed), plus a flag saying whether portable
 * grounding is permitted on a piece of equipment. The edited form extends the added one with
 * creation time, NewIndex and NewComment, so it carries both the old and the new index and
 * comment. The removed form repeats type, equipment and creation time but has no index or comment.
 */
using System;

namespace Belbeno.Oik.Tm.Dto
{
    public class MqttPlacardAddedDto
    {
        public Guid Id { get; set; }
        public int TypeId { get; set; }
        public string TypeName { get; set; }
        public Guid EquipmentId { get; set; }
        public string EquipmentName { get; set; }
        public int? Index { get; set; }
        public string Comment { get; set; }
    }

    public class MqttPlacardEditedDto : MqttPlacardAddedDto
    {
        public DateTime CreatedTime { get; set; }
        public int? NewIndex { get; set; }
        public string NewComment { get; set; }
    }

    public class MqttPlacardRemovedDto
    {
        public Guid Id { get; set; }
        public int TypeId { get; set; }
        public string TypeName { get; set; }
        public Guid EquipmentId { get; set; }
        public string EquipmentName { get; set; }
        public DateTime CreatedTime { get; set; }
    }

    public class MqttPermittedPortableGroundDto
    {
        public Guid EquipmentId { get; set; }
        public string EquipmentName { get; set; }
        public bool IsPermitted { get; set; }
    }
}
