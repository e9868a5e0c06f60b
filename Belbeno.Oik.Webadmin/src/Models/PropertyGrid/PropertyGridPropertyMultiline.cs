/*
 * A string property edited in PropertyGridMultiline. On top of the shared parameters, it passes
 * DisplayName as Title.
 */
using System.Diagnostics.CodeAnalysis;
using Belbeno.Oik.Webadmin.Components;

namespace Belbeno.Oik.Webadmin.Models.PropertyGrid;

public class PropertyGridPropertyMultiline : PropertyGridProperty<string>
{
    public override Type ComponentType => typeof(PropertyGridMultiline);

    public PropertyGridPropertyMultiline(string value, PropertyGridPropertyOptions options)
    {
        Initialize(value, options);
        PrepareParameters();
    }

    [MemberNotNull(nameof(ComponentParameters))]
    protected sealed override void PrepareParameters()
    {
        base.PrepareParameters();
        // Only Initialize sets DisplayName, so the constructor has to call Initialize before
        // PrepareParameters.
        ComponentParameters.Add("Title", DisplayName);
    }
}
