/*
 * Reads attributes off an ItemPropertyInfo by checking what its Descriptor really is: a
 * component-model PropertyDescriptor, a reflected PropertyInfo, or anything else. GetAttributes
 * gathers every match, GetAttribute takes the first one or null, and GetBoolPresentation turns
 * that into a display mode.
 */
using AppBaseNs.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace AppBaseNs.DataPresentation
{
    /// <summary>
    /// Расширения для <see cref="ItemPropertyInfo"/>.
    /// </summary>
    internal static class ItemPropertyInfoExtensions
    {
        /// <summary>
        /// Первый атрибут типа <typeparamref name="T"/> свойства.
        /// </summary>
        internal static T GetAttribute<T>(this ItemPropertyInfo itemProperty) where T : Attribute
        {
            // Returns null when the descriptor has no attribute of type T or is of neither
            // supported kind.
            return GetAttributes<T>(itemProperty).FirstOrDefault();
        }

        /// <summary>
        /// Все атрибуты типа <typeparamref name="T"/> свойства.
        /// </summary>
        internal static IEnumerable<T> GetAttributes<T>(this ItemPropertyInfo itemProperty) where T : Attribute
        {
            var result = new List<T>();
            // PropertyDescriptor is tested first, so its attribute collection wins over
            // reflection.
            if (itemProperty.Descriptor is PropertyDescriptor descriptor)
            {
                result.AddRange(descriptor.Attributes.OfType<T>());
                return result;
            }

            if (itemProperty.Descriptor is PropertyInfo propertyInfo)
                return propertyInfo.GetCustomAttributes(typeof(T), true).OfType<T>();

            // A null descriptor, or one of any other type, gives an empty sequence instead of an
            // exception.
            return Enumerable.Empty<T>();
        }

        /// <summary>
        /// Способ отображения логического значения свойства.
        /// </summary>
        public static BoolPresentation GetBoolPresentation(this ItemPropertyInfo itemProperty)
        {
            var attribute = GetAttribute<BoolPresentationAttribute>(itemProperty);
            // With no attribute on the property, the Default mode is used.
            if (attribute == null)
                return BoolPresentation.Default;
            return attribute.BoolPresentation;
        }
    }
}
