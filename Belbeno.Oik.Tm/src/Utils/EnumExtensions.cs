using System;
using System.ComponentModel;
using System.Reflection;

namespace Belbeno.Oik.Tm.Utils
{
  public static class EnumExtensions
  {
    /// <summary>
    /// The [Description] text of an enum member; the member's name when it has none. For a
    /// combination of flags with no member of its own, the descriptions joined by ", ".
    /// </summary>
    public static string GetDescription(this Enum value)
    {
      if (value == null) return string.Empty;
      var type = value.GetType();
      var name = Enum.GetName(type, value);
      if (name != null)
      {
        return DescriptionOf(type, name);
      }
      if (type.GetCustomAttribute<FlagsAttribute>() != null)
      {
        var parts = new System.Collections.Generic.List<string>();
        var bits = Convert.ToUInt64(value);
        foreach (var member in Enum.GetValues(type))
        {
          var memberBits = Convert.ToUInt64(member);
          if (memberBits != 0 && (memberBits & (memberBits - 1)) == 0 && (bits & memberBits) != 0)
          {
            parts.Add(DescriptionOf(type, Enum.GetName(type, member)));
            bits &= ~memberBits;
          }
        }
        if (parts.Count > 0 && bits == 0)
        {
          return string.Join(", ", parts);
        }
      }
      return value.ToString();
    }

    private static string DescriptionOf(Type type, string name)
    {
      return type.GetField(name)?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? name;
    }
  }
}
