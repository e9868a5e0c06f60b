using System.Diagnostics.CodeAnalysis;
using Belbeno.Oik.Webadmin.Components;

namespace Belbeno.Oik.Webadmin.Models.PropertyGrid;

/// <summary>
/// A custom type that represents a <see cref="PropertyGridProperty{T}"/>
/// to be used for when <see cref="PropertyGridValuesCheckbox"/> component
/// is used. Allows for custom string values assigned for checked and unchecked
/// components.
/// </summary>
public class PropertyGridPropertyValuesCheckbox : PropertyGridProperty<string>
{
    /// <summary>
    /// A string value for unchecked checkbox.
    /// </summary>
    public string NoValue { get; set; } = null!;

    /// <summary>
    /// A string value for checked checkbox.
    /// </summary>
    public string YesValue { get; set; } = null!;

    public override Type ComponentType => typeof(PropertyGridValuesCheckbox);

    /// <summary>
    /// Initializes this custom property grid property.
    /// </summary>
    /// <param name="value">An initial value of property.</param>
    /// <param name="options">Values property custom options.</param>
    public void Initialize(string value, PropertyGridValuesCheckboxProperty options)
    {
        // NoValue and YesValue must be assigned before PrepareParameters. Otherwise their null
        // defaults are passed to the component.
        base.Initialize(value, options);

        NoValue = options.NoValue;
        YesValue = options.YesValue;

        PrepareParameters();
    }

    /// <summary>
    /// Prepares parameters that can be passed to Selector component.
    /// This will also prepare parameters that were defined in parent class.
    /// </summary>
    [MemberNotNull(nameof(ComponentParameters))]
    protected sealed override void PrepareParameters()
    {
        // The custom keys go in before the base keys. Order does not affect lookup, but every key
        // must be distinct because Add throws on duplicates.
        ComponentParameters.Add(nameof(NoValue), NoValue);
        ComponentParameters.Add(nameof(YesValue), YesValue);
        base.PrepareParameters();
    }
}
