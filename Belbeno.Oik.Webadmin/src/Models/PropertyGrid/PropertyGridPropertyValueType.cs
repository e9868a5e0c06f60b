using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using Belbeno.Oik.Webadmin.Components;

namespace Belbeno.Oik.Webadmin.Models.PropertyGrid;

/// <summary>
/// A general property grid property that represents a value type.
/// Those include bool, TimeSpan and DateTime.
/// </summary>
/// <typeparam name="T">The type of property.</typeparam>
public class PropertyGridPropertyValueType<T> : PropertyGridProperty<T>, IPropertyGridValueTypeProperty
{
    /// <inheritdoc/>
    public override Type ComponentType
    {
        get
        {
            // The editor is chosen from the runtime type of the current value. A null value, or
            // any type other than Color or bool, falls back to SecondaryText.
            return InnerValue switch
            {
                Color => typeof(PropertyGridColorPicker),
                bool => typeof(PropertyGridCheckbox),
                _ => typeof(SecondaryText)
            };
        }
    }

    /// <summary>
    /// Initializes a value type property. Object type is to be expected as it does not
    /// allow polymorphism.
    /// </summary>
    /// <param name="value">An object value.</param>
    /// <param name="options">General options for properties.</param>
    public void Initialize(object value, PropertyGridPropertyOptions options)
    {
        // The cast throws InvalidCastException when the runtime type is not T. For a non-nullable
        // value-type T, a null value throws NullReferenceException.
        base.Initialize((T)value, options);
        PrepareParameters();
    }

    /// <inheritdoc/>
    [MemberNotNull(nameof(ComponentParameters))]
    protected sealed override void PrepareParameters() => base.PrepareParameters();
}
