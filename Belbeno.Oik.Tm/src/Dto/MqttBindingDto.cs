/*
 * Message payloads about a binding of a model element: the base carries the binding's Id,
 * EquipmentId, numeric type, display name, name and value, and each derived class adds one more
 * field (Changes, NewBindingType or NewTmAddrString). MqttBindingFromModusDto stands apart and
 * carries only a scheme number and document name.
 */
using System;

namespace Belbeno.Oik.Tm.Dto
{
    /// <summary>
    /// Привязка элемента модели к телепараметру или объекту. BindingType - числовое значение
    /// TobBindingType.
    /// </summary>
    public class MqttBindingDto
    {
        public Guid Id { get; set; }
        public Guid EquipmentId { get; set; }
        public int BindingType { get; set; }
        public string NameToDisplay { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class MqttBindingWithChangesDto : MqttBindingDto
    {
        public string Changes { get; set; }
    }

    public class MqttBindingWithNewTypeDto : MqttBindingDto
    {
        public int NewBindingType { get; set; }
    }

    public class MqttBindingWithNewTmAddrDto : MqttBindingDto
    {
        public string NewTmAddrString { get; set; }
    }

    public class MqttBindingFromModusDto
    {
        public int SchemeId { get; set; }
        public string DocName { get; set; }
    }
}
