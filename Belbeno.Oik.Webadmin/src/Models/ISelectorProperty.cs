/*
 * An untyped value and option list, read by IPropertyGridPropertyWithSelector.Initialize.
 */
using Belbeno.Oik.Webadmin.Models.PropertyGrid;
using System.Collections;

namespace Belbeno.Oik.Webadmin.Models
{
    public interface ISelectorProperty
    {
        object? GenericValue { get; }
        IEnumerable GenericOptions { get; }
    }
}
