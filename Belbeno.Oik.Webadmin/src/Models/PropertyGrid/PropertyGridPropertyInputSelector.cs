/*
 * A string selector property that only changes the rendered component to
 * PropertyGridInputSelector.
 */
using Belbeno.Oik.Webadmin.Components;

namespace Belbeno.Oik.Webadmin.Models.PropertyGrid;

public class PropertyGridPropertyInputSelector : PropertyGridPropertyWithSelector<string>
{
    public override Type ComponentType => typeof(PropertyGridInputSelector);
}
