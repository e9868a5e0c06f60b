/*
 * Map placemark message payloads. The base names a placemark and its layer, and the edited form
 * adds the old name and layer plus IsReplaced. Import and remove-all messages carry only a count.
 * The binding payloads tie a placemark to a numeric binding type, name and value, and the edited
 * one also keeps the old name and value.
 */
using System;

namespace Belbeno.Oik.Tm.Dto
{
    public class MqttMapPlacemarkDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string LayerName { get; set; }
    }

    public class MqttMapPlacemarkEditedDto : MqttMapPlacemarkDto
    {
        public string OldName { get; set; }
        public string OldLayerName { get; set; }
        public bool IsReplaced { get; set; }
    }

    public class MqttMapPlacemarksImportedDto
    {
        public int Count { get; set; }
    }

    public class MqttMapPlacemarksRemovedAllDto
    {
        public int Count { get; set; }
    }

    public class MqttMapPlacemarkBindingDto
    {
        public Guid PlacemarkId { get; set; }
        public string PlacemarkName { get; set; }
        public int BindingType { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class MqttMapPlacemarkBindingEditedDto : MqttMapPlacemarkBindingDto
    {
        public string OldName { get; set; }
        public string OldValue { get; set; }
    }
}
