using System.Diagnostics.CodeAnalysis;
using Belbeno.Oik.Webadmin.Components;
using Belbeno.Oik.Webadmin.Extensions;

namespace Belbeno.Oik.Webadmin.Models.PropertyGrid;

public class PropertyGridEnumProperty<T> : PropertyGridProperty<T>, IPropertyGridEnumProperty
    where T : Enum
{
    public override Type ComponentType => typeof(PropertyGridSelector<T>);

    /// <summary>
    /// Initializes the enum property.
    /// </summary>
    /// <param name="value">The enum value.</param>
    /// <param name="options">General options for the property.</param>
    public void Initialize(T value, PropertyGridPropertyOptions options)
    {
        base.Initialize(value, options);

        // Prepare localized options for the selector component.
        List<TextValueItem<T>> items = new();
        // The runtime enum type of the value is used, so a null value throws. Items come in the
        // order Enum.GetValues returns them, which is by underlying value.
        foreach (object? item in Enum.GetValues(value.GetType()))
        {
            if (item is Enum e)
            {
                // The text is localized once here. A later culture change does not update the
                // list.
                items.Add(new TextValueItem<T> { Text = e.GetLocalizedName(), Value = (T)item });
            }
        }

        // Options must be set before PrepareParameters passes it as "Data".
        Options = items;
        PrepareParameters();
    }

    [MemberNotNull(nameof(ComponentParameters))]
    protected sealed override void PrepareParameters()
    {
        ComponentParameters.Add("Data", Options);
        ComponentParameters.Add("AdditionalAttributes", new Dictionary<string, object>{["class"] = "w-[296px]"});
        base.PrepareParameters();
    }

    /// <summary>
    /// An enumerable of available options for the selector component.
    /// </summary>
    public IEnumerable<TextValueItem<T>> Options { get; private set; } = Enumerable.Empty<TextValueItem<T>>();
}
