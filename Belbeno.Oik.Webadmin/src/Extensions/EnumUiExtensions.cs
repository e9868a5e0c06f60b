/*
 * Returns the name from an enum member's LocalizedNameAttribute, or the value's ToString text when
 * no such attribute is found.
 */
using System.Reflection;
using Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes;

namespace Belbeno.Oik.Webadmin.Extensions;

public static class EnumUiExtensions
{
    public static string GetLocalizedName(this Enum value)
    {
        var memInfo = value
            .GetType()
            .GetMember(value.ToString())
            .FirstOrDefault();
        
        // A combined flags value or an undefined number has no member of that name, so memInfo is
        // null.
        var attr = memInfo?.GetCustomAttribute<LocalizedNameAttribute>();
        return attr?.Name ?? value.ToString();
    }
}
