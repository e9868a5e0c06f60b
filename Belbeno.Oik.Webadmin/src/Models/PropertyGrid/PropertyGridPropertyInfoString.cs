/*
 * A read-only string property. PrepareParameters skips the base and passes only Value, so
 * PropertyGridInfoString gets no Enabled flag and no ValueChanged callback.
 */
using System.Diagnostics.CodeAnalysis;
using Belbeno.Oik.Webadmin.Components;

namespace Belbeno.Oik.Webadmin.Models.PropertyGrid;

public class PropertyGridPropertyInfoString : PropertyGridProperty<string>
{
    public override Type ComponentType => typeof(PropertyGridInfoString);

    public PropertyGridPropertyInfoString(string value, PropertyGridPropertyOptions options)
    {
        Initialize(value, options);
        PrepareParameters();
    }

    [MemberNotNull(nameof(ComponentParameters))]
    protected sealed override void PrepareParameters() => ComponentParameters.Add("Value", InnerValue);
}
