using System.ComponentModel;
using System.Reflection;

namespace Belbeno.Oik.Utils;

public static class EnumFieldExtensions
{
    /// <summary>The field that declares the enum value (null for a value no field names).</summary>
    public static FieldInfo GetField(this Enum value) => value.GetType().GetField(value.ToString(), BindingFlags.Public | BindingFlags.Static);

    /// <summary>The text of the member's [Description] (null without one).</summary>
    public static string Description(this MemberInfo member) => member.GetCustomAttribute<DescriptionAttribute>()?.Description;
}
