// Stand-in for Caliburn.Micro's ConventionManager (WPF part): element conventions by control type, of which a
// message attached without an event name uses the default event.
using System;
using System.Collections.Generic;
using System.Windows;

namespace Caliburn.Micro
{
    /// <summary>What a control type binds by convention and which event a message on it attaches to.</summary>
    public class ElementConvention
    {
        public Type ElementType { get; set; }
        public string ParameterProperty { get; set; }
        public DependencyProperty BindableProperty { get; set; }
        public string EventName { get; set; }
    }

    public static class ConventionManager
    {
        private static readonly Dictionary<Type, ElementConvention> ElementConventions = new Dictionary<Type, ElementConvention>();

        public static ElementConvention AddElementConvention<T>(DependencyProperty bindableProperty, string parameterProperty, string eventName)
        {
            var convention = new ElementConvention { ElementType = typeof(T), BindableProperty = bindableProperty, ParameterProperty = parameterProperty, EventName = eventName };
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
