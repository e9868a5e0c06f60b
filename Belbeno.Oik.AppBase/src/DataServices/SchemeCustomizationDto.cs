/*
 * A customization entry keyed by an int Id and a SchemeCustomizationId. VoltageLevel and Color
 * start empty, while Value may be null.
 */
namespace AppBaseNs.DataServices
{
    public class SchemeCustomizationDto
    {
        public int Id { get; set; }

        public SchemeCustomizationId CustomizationId { get; set; }

        public string VoltageLevel { get; set; } = string.Empty;

        public string Color { get; set; } = string.Empty;

        public string Value { get; set; }
    }
}
