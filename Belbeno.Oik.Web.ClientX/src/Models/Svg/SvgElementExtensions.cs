/*
 * Extensions for Svg library elements. One decides whether an element is shown by checking its own
 * display and visibility and those of enclosing groups. The other sets an attribute from a string
 * name and value: text and transform have dedicated handling, a writable typed property is used
 * where one exists, and a raw custom attribute is used otherwise.
 */
using System.ComponentModel;
using Svg;
using Svg.Transforms;

namespace Belbeno.Oik.Web.ClientX.Models.Svg
{
    /// <summary>
    /// Расширения для svg элементов
    /// </summary>
    public static class SvgElementExtensions
    {
        /// <summary>
        /// Определить является ли элемент видимым с учетом дерева элементов svg дочернего элемента
        /// </summary>
        /// <param name="element">Элемент svg</param>
        /// <returns>Элемент виден?</returns>
        public static bool IsVisibleRecursive(this SvgElement element)
        {
            var display = element.Display?.Trim();
            var visibility = element.Visibility?.Trim();

            // Display none hides the element; any explicit visibility other than visible, e.g.
            // hidden or collapse, also hides it, while a missing visibility passes.
            if (string.Equals(display, "none", StringComparison.OrdinalIgnoreCase) ||
                (visibility is not null && !string.Equals(visibility, "visible", StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }

            // The walk continues only through SvgGroup parents, so it stops with true at the first
            // ancestor that is not a group, such as the root svg.
            return element.Parent is not SvgGroup group || group.IsVisibleRecursive();
        }

        /// <summary>
        /// Установить значение параметру svg элемента
        /// </summary>
        /// <param name="element">Svg элемент</param>
        /// <param name="property">Имя свойства</param>
        /// <param name="value">Значение</param>
        /// <exception cref="Exception"></exception>
        public static void SetProperty(this SvgElement element, string property, string value)
        {
            switch (property.ToLower())
            {
                case "text":
                    if (element is SvgTextBase textElement)
                    {
                        textElement.Text = value;
                    }
                    else
                    {
                        throw new Exception($"Cannot set text to non-text element");
                    }
                    break;

                case "transform":
                    element.Transforms = new SvgTransformConverter().ConvertFromInvariantString(value) as SvgTransformCollection;
                    break;

                default:
                    // Hyphens are removed and case is ignored, so stroke-width finds StrokeWidth;
                    // read-only or unknown names are stored as a custom attribute under the name
                    // as given.
                    var descriptor = TypeDescriptor.GetProperties(element).Find(property.Replace("-", string.Empty), true);
                    if (descriptor != null && !descriptor.IsReadOnly)
                    {
                        var convertedValue = descriptor.Converter.ConvertFromInvariantString(value);
                        descriptor.SetValue(element, convertedValue);
                    }
                    else
                    {
                        element.CustomAttributes[property] = value;
                    }
                    break;
            }
        }
    }
}
