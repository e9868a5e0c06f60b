/*
 * Extension methods for SVG elements. One decides whether an element renders by checking its own
 * display and visibility, then each enclosing group up the tree. The other assigns a named
 * attribute from a string: text and transform get special handling, other names go through type
 * descriptors, and anything unmatched ends up in the custom attributes.
 */
using System;
using System.ComponentModel;
using Svg.Pathing;
using Svg.Transforms;
using Svg;

namespace Belbeno.Oik.Modules.Scheme.SvgModel 
{
    public static class SvgElementExtensions
    {
        public static bool IsVisibleRecursive(this SvgElement element)
        {
            if (element == null)
            {
                return false;
            }

            var display = element.Display?.Trim();
            var visibility = element.Visibility?.Trim();

            // Any explicit visibility other than "visible" (trimmed, any case) hides the element,
            // for example "hidden"; a null visibility counts as visible.
            if (
                string.Equals(display, "none", StringComparison.OrdinalIgnoreCase) ||
                (visibility != null && !string.Equals(visibility, "visible", StringComparison.OrdinalIgnoreCase))
                )
            {
                return false;
            }

            // The walk climbs only while the parent is an SvgGroup; any other parent type ends it
            // and the element counts as visible.
            var parentGroup = element.Parent as SvgGroup;
            if (parentGroup != null && !parentGroup.IsVisibleRecursive())
            {
                return false;
            }

            return true;
        }

        public static void SetProperty(this SvgElement element, string property, string value)
        {
            // The lowercased copy serves only the two special-case checks; the descriptor lookup
            // below ignores case on its own.
            string testProp = property.ToLower();

            if (testProp == "text")
            {
                if (element is not SvgTextBase textBase)
                {
                    throw new System.Exception("Cannot set text to non-text element");
                }

                textBase.Text = value;
            }
            else if (testProp == "transform")
            {
                element.Transforms =
                    (SvgTransformCollection) new SvgTransformConverter().ConvertFromInvariantString(value);
            }
            else
            {
                var descriptors = TypeDescriptor.GetProperties(element);
                // Hyphens are removed so a name like "font-size" matches a property named
                // FontSize.
                var descriptor = descriptors.Find(property.Replace("-", string.Empty), true);

                if (descriptor != null && !descriptor.IsReadOnly)
                {
                    var converter = descriptor.Converter;
                    // Without a converter, the property is set to null rather than to the string.
                    var val = (converter == null) ? null : converter.ConvertFromInvariantString(value);
                    descriptor.SetValue(element, val);
                }
                else
                {
                    // Names with no writable property are stored verbatim, hyphens and original
                    // case included.
                    element.CustomAttributes[property] = value;
                }
            }
        }
    }
}
