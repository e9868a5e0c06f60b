/*
 * A nullable date-time property shown in PropertyGridDateTimePicker, which passes only the shared
 * Value, Enabled and ValueChanged parameters.
 */
using System.Diagnostics.CodeAnalysis;
using Belbeno.Oik.Webadmin.Components;

namespace Belbeno.Oik.Webadmin.Models.PropertyGrid;

public class PropertyGridPropertyDateTime : PropertyGridProperty<DateTime?>
{

    public override Type ComponentType => typeof(PropertyGridDateTimePicker);

    public PropertyGridPropertyDateTime(DateTime? value, PropertyGridPropertyOptions options)
    {
        // Initialize runs first so the parameters capture the value and the Enabled flag.
        // PrepareParameters uses Dictionary.Add, so a second call throws.
        Initialize(value, options);
        PrepareParameters();
    }

    [MemberNotNull(nameof(ComponentParameters))]
    protected sealed override void PrepareParameters() => base.PrepareParameters();
}
