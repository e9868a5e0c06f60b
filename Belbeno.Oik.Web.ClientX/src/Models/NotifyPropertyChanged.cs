/*
 * Base class for change notification: property setters call SetPropertyValue, which stores a new
 * value and raises PropertyChanged with the calling property's name. An empty name, used by
 * Refresh and SetPropertyValueAndRefresh, tells listeners that every property changed.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Belbeno.Oik.Web.ClientX.Models;

public class NotifyPropertyChanged : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Raises a single event with an empty name, the INotifyPropertyChanged convention for all
    /// properties.
    /// </summary>
    public virtual void Refresh()
    {
        NotifyOfPropertyChange(string.Empty);
    }

    protected virtual void SetPropertyValue<TValue>(
        ref TValue field,
        TValue value,
        [CallerMemberName] string propertyName = null)
    {
        // Static object.Equals treats two nulls as equal; an unchanged value raises no event.
        if(Equals(field, value))
        {
            return;
        }
        
        field = value;
        NotifyOfPropertyChange(propertyName);
        
    }

    protected virtual void SetPropertyValueAndRefresh<TValue>(
        ref TValue field,
        TValue value)
    {
        // Passing an empty name overrides CallerMemberName, so listeners refresh everything; no
        // event when the value is unchanged.
        SetPropertyValue(ref field, value, string.Empty);
    }

    protected virtual void NotifyOfPropertyChange([CallerMemberName] string propertyName = null)
    {
        // With no subscribers the null-conditional call raises nothing.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

}
