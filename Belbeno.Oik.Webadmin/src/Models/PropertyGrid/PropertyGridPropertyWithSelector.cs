using System.Collections;
using Belbeno.Oik.Webadmin.Components;
using Belbeno.Oik.Webadmin.Interfaces;

namespace Belbeno.Oik.Webadmin.Models.PropertyGrid;

/// <summary>
/// This class represents any PGP that has an component that allows for selection of a specified value.
/// Such components include Selector, InputSelector.
/// </summary>
/// <typeparam name="T">The type of options</typeparam>
public class PropertyGridPropertyWithSelector<T> : PropertyGridProperty<T>, IPropertyGridPropertyWithSelector
{
    public override Type ComponentType => typeof(PropertyGridSelector<T>);

    /// <summary>
    /// This is a non-generic view of the same Options, for code that does not know T.
    /// </summary>
    public IEnumerable GenericOptions => Options;

    /// <summary>
    /// Array of pairs that represent options that can be chosen from.
    /// </summary>
    public IEnumerable<TextValueItem<T>> Options { get; private set; } = Enumerable.Empty<TextValueItem<T>>();

    /// <summary>
    /// The constructor sets up nothing. Initialize must be called before the property is rendered.
    /// </summary>
    public PropertyGridPropertyWithSelector()
    {
    }

    /// <summary>
    /// Initializes this custom property grid property.
    /// </summary>
    /// <param name="value">An initial value of property.</param>
    /// <param name="options">Values property custom options.</param>
    public void Initialize(ISelectorProperty value, PropertyGridPropertyOptions options)
    {
        // GenericValue must be a T, or null for a reference T, otherwise the cast throws.
        base.Initialize((T)value.GenericValue, options);

        // When GenericOptions is null or is not a sequence of TextValueItem<T>, the selector gets
        // an empty list instead of failing.
        Options = value.GenericOptions as IEnumerable<TextValueItem<T>> ?? new List<TextValueItem<T>>();

        PrepareParameters();
    }

    /// <summary>
    /// Prepares parameters that can be passed to Selector component.
    /// This will also prepare parameters that were defined in parent class.
    /// </summary>
    protected sealed override void PrepareParameters()
    {
        // "Data" holds the same Options reference that the property exposes.
        ComponentParameters.Add("Data", Options);
        ComponentParameters.Add("AdditionalAttributes", new Dictionary<string, object>{["class"] = "w-[296px]"});
        
        base.PrepareParameters();
    }
}
