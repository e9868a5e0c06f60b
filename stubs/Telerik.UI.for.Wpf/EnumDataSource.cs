// Stand-in for Telerik UI for WPF, Telerik.Windows.Data.EnumDataSource and EnumMemberViewModel:
// the members of an enum as items a combo box binds to, named by their [Display]/[Description].
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace Telerik.Windows.Data
{
    public class EnumMemberViewModel
    {
        public EnumMemberViewModel(object value, string name, string displayName, string description)
        {
            Value = value;
            Name = name;
            DisplayName = displayName;
            Description = description;
        }

        public object Value { get; }
        public string Name { get; }
        public string DisplayName { get; }
        public string Description { get; }

        public override string ToString() => DisplayName;
    }

    public class EnumDataSource : IEnumerable<EnumMemberViewModel>
    {
        public Type EnumType { get; set; }

        /// <summary>The browsable members of the enum, in declaration order.</summary>
        public static IEnumerable<EnumMemberViewModel> FromType<TEnum>() where TEnum : struct, Enum => FromType(typeof(TEnum));

        public static IEnumerable<EnumMemberViewModel> FromType(Type enumType)
        {
            foreach (var field in enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (field.GetCustomAttribute<BrowsableAttribute>()?.Browsable == false) continue;
                var display = field.GetCustomAttribute<DisplayAttribute>();
                var description = field.GetCustomAttribute<DescriptionAttribute>()?.Description ?? display?.GetDescription();
                var displayName = display?.GetName() ?? field.GetCustomAttribute<DescriptionAttribute>()?.Description ?? field.Name;
                yield return new EnumMemberViewModel(field.GetValue(null), field.Name, displayName, description);
            }
        }

        public IEnumerator<EnumMemberViewModel> GetEnumerator() =>
            (EnumType == null ? Enumerable.Empty<EnumMemberViewModel>() : FromType(EnumType)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
