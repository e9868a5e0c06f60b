/*
 * Payloads for reference-data edits. Action says whether an entry was added, modified or removed,
 * and both the current and the old name travel with it. The subclasses key the entry either by
 * Guid or by int, and the int form also keeps OldId.
 */
using System;

namespace Belbeno.Oik.Tm.Dto
{
    public enum MqttDtoEditAction
    {
        Add,
        Modify,
        Remove
    }

    /// <summary>
    /// Изменение записи справочника; Action говорит, добавлена, изменена или удалена запись.
    /// </summary>
    public abstract class MqttReferenceDataDto
    {
        public MqttDtoEditAction Action { get; set; }
        public string Name { get; set; }
        public string OldName { get; set; }
    }

    public class MqttReferenceDataWithGuidIdDto : MqttReferenceDataDto
    {
        public Guid Id { get; set; }
    }

    public class MqttReferenceDataWithIntIdDto : MqttReferenceDataDto
    {
        public int Id { get; set; }
        public int OldId { get; set; }
    }
}
