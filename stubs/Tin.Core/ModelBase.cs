// Stand-in for Tin.Core's ModelBase: the base of the app's bindable models, a Caliburn
// PropertyChangedBase with the OnPropertyChanged, SetPropertyValue and SetPropertyReference forms the models call.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Caliburn.Micro;

namespace Tin.Core
{
    public partial class ModelBase : PropertyChangedBase
    {
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            NotifyOfPropertyChange(propertyName);
        }

        protected void OnPropertyChanged<TProperty>(Expression<Func<TProperty>> property)
        {
            NotifyOfPropertyChange(property);
        }

        /// <summary>
        /// Sets the field and raises PropertyChanged when the value differs; true when it changed.
        /// </summary>
        protected bool SetPropertyValue<TValue>(ref TValue field, TValue value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
            {
                return false;
            }

            field = value;
            NotifyOfPropertyChange(propertyName);
            return true;
        }

        /// <summary>
        /// Sets a reference field when it holds another object: calls onChanged with the old and the new
        /// object, then raises PropertyChanged; true when it changed.
        /// </summary>
        protected bool SetPropertyReference<T>(ref T field, T value, Action<T, T> onChanged, [CallerMemberName] string propertyName = null) where T : class
        {
            if (ReferenceEquals(field, value))
            {
                return false;
            }

            var oldValue = field;
            field = value;
            onChanged?.Invoke(oldValue, value);
            NotifyOfPropertyChange(propertyName);
            return true;
        }
    }
}
