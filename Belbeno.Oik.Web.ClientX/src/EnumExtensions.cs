using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace Belbeno.Oik.Web.ClientX;

// In the root namespace: the pages call these on enums without importing Util.
public static class EnumExtensions
{
    /// <summary>The member's [Description] (else its [Display] name, else its name).</summary>
    public static string GetDescription(this Enum value)
    {
        var member = GetMember(value);
        return member?.GetCustomAttribute<DescriptionAttribute>()?.Description
               ?? member?.GetCustomAttribute<DisplayAttribute>()?.GetName()
               ?? value.ToString();
    }

    /// <summary>The member's [Display] name (else its [Description], else its name).</summary>
    public static string ToDisplayName(this Enum value)
    {
        var member = GetMember(value);
        return member?.GetCustomAttribute<DisplayAttribute>()?.GetName()
               ?? member?.GetCustomAttribute<DescriptionAttribute>()?.Description
               ?? value.ToString();
    }

    public static bool IsValid(this Enum value) => Enum.IsDefined(value.GetType(), value);

    private static MemberInfo? GetMember(Enum value) =>
        value.GetType().GetMember(value.ToString()).FirstOrDefault();
}
