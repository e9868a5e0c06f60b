/*
 * A numeric property rendered by PropertyGridNumericInput<T>. Initialize copies the bounds from
 * the numeric options and then builds the parameters: MinValue and MaxValue when they are present,
 * plus a fixed width class. Callers must call this Initialize, because no constructor prepares the
 * parameters.
 */
using System.Diagnostics.CodeAnalysis;
using Belbeno.Oik.Webadmin.Components;

namespace Belbeno.Oik.Webadmin.Models.PropertyGrid;

public class PropertyGridPropertyNumeric<T> : PropertyGridProperty<T>, IPropertyGridPropertyNumeric
{
    private T _minValue = default!;
    private T _maxValue = default!;

    public override Type ComponentType => typeof(PropertyGridNumericInput<T>);

    public void Initialize(T value, PropertyGridNumericPropertyOptions<T> options)
    {
        base.Initialize(value, options);

        _minValue = options.MinimumValue;
        _maxValue = options.MaximumValue;

        PrepareParameters();
    }

    [MemberNotNull(nameof(ComponentParameters))]
    protected sealed override void PrepareParameters()
    {
        base.PrepareParameters();

        // For a non-nullable T this check is always true, so bounds left unset still pass their
        // default, which is 0 and 0 for int.
        if (_minValue != null)
        {
            ComponentParameters.Add(nameof(PropertyGridNumericInput<T>.MinValue), _minValue);
        }

        if (_maxValue != null)
        {
            ComponentParameters.Add(nameof(PropertyGridNumericInput<T>.MaxValue), _maxValue);
        }

        ComponentParameters.Add("AdditionalAttributes", new Dictionary<string, object> { ["class"] = $"w-[296px]" });
    }
}
