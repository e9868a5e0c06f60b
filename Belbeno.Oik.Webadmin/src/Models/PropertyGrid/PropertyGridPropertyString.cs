/*
 * A text-box property. Its extra parameters are the password flag from
 * PropertyGridStringPropertyOptions and a fixed width class.
 */
using System.Diagnostics.CodeAnalysis;
using Belbeno.Oik.Webadmin.Components;

namespace Belbeno.Oik.Webadmin.Models.PropertyGrid;

public class PropertyGridPropertyString : PropertyGridProperty<string>
{
    private readonly bool _isPasswordInput;
    public PropertyGridPropertyString(string value, PropertyGridStringPropertyOptions options)
    {
        Initialize(value, options);
        // The flag is stored before PrepareParameters because that method reads it.
        // PrepareParameters also needs Initialize to have run first, for Value and Enabled.
        _isPasswordInput = options.IsPassword;
        PrepareParameters();
    }

    public override Type ComponentType => typeof(PropertyGridTextBox);

    [MemberNotNull(nameof(ComponentParameters))]
    protected sealed override void PrepareParameters()
    {
        base.PrepareParameters();
        ComponentParameters.Add("IsPasswordInput", _isPasswordInput);
        ComponentParameters.Add("AdditionalAttributes", new Dictionary<string, object> { ["class"] = $"w-[296px]" });
    }
}
