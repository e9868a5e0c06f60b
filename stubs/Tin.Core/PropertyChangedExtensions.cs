// Stand-in for Tin.Core's SetPropertyValue form on any Caliburn notifying object (screens,
// PropertyChangedBase): the same rule as ModelBase.SetPropertyValue, for classes that derive from
// Caliburn's bases instead of ModelBase.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Caliburn.Micro;

namespace Tin.Core
{
    public static class PropertyChangedExtensions
    {
        /// <summary>Sets the field and raises PropertyChanged when the value differs; true when it changed.</summary>
        public static bool SetPropertyValue<TValue>(this INotifyPropertyChangedEx owner, ref TValue field, TValue value,
            [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<TValue>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            owner.NotifyOfPropertyChange(propertyName);
            return true;
        }
    }
}
