// Stand-in for Caliburn.Micro's ConventionManager (WPF part): element conventions by control type, of which a
// message attached without an event name uses the default event.
using System;
using System.Collections.Generic;
using System.Windows;

namespace Caliburn.Micro
{
    /// <summary>Which event a message on a control type attaches to by convention.</summary>
    public class ElementConvention
    {
        public string EventName { get; set; }
    }

    public static class ConventionManager
    {
        private static readonly Dictionary<Type, ElementConvention> ElementConventions = new Dictionary<Type, ElementConvention>();

        public static ElementConvention AddElementConvention<T>(DependencyProperty bindableProperty, string parameterProperty, string eventName)
        {
            var convention = new ElementConvention { EventName = eventName };
            ElementConventions[typeof(T)] = convention;
            return convention;
        }

        /// <summary>The convention of the type or of its nearest base type that has one.</summary>
        public static ElementConvention GetElementConvention(Type elementType)
        {
            for (var type = elementType; type != null; type = type.BaseType)
            {
                if (ElementConventions.TryGetValue(type, out var convention)) return convention;
            }
            return null;
        }
    }
}
