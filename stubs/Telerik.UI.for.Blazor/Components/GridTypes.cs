// Stand-in for Telerik UI for Blazor: the grid's event arguments, state and template contexts.
using Microsoft.AspNetCore.Components.Web;
using Telerik.DataSource;

namespace Telerik.Blazor.Components;

/// <summary>
/// Holds the grid's event arguments, state and template contexts, plus helpers that resolve a
/// dotted field path to a member type and turn typed text into a value. GridState carries only
/// filters, sorts, groups, page and selection, without Telerik's skip, column states or edit items.
/// </summary>
public class GridReadEventArgs : EventArgs
{
    public DataSourceRequest Request { get; set; }
    public System.Collections.IEnumerable Data { get; set; }
    public int Total { get; set; }
}

public class GridRowRenderEventArgs : EventArgs
{
    public object Item { get; set; }
    public string Class { get; set; }
}

public class GridRowClickEventArgs : EventArgs
{
    public object Item { get; set; }
}

public class GridState<TItem>
{
    public ICollection<IFilterDescriptor> FilterDescriptors { get; set; } = new List<IFilterDescriptor>();
    public ICollection<SortDescriptor> SortDescriptors { get; set; } = new List<SortDescriptor>();
    public ICollection<GroupDescriptor> GroupDescriptors { get; set; } = new List<GroupDescriptor>();
    public int? Page { get; set; }
    public ICollection<TItem> SelectedItems { get; set; } = new List<TItem>();
}

public class GridStateEventArgs<TItem> : EventArgs
{
    public GridState<TItem> GridState { get; set; }
}

public class FilterMenuTemplateContext
{
    public CompositeFilterDescriptor FilterDescriptor { get; set; }
}

public class GridGroupTemplateContext
{
    public object Value { get; set; }
}

/// <summary>Filter helpers shared by the grid and the tree list.</summary>
internal static class FilterUtil
{
    public static string MemberOf(IFilterDescriptor f) => f switch
    {
        FilterDescriptor fd => fd.Member,
        CompositeFilterDescriptor c => c.FilterDescriptors.Select(MemberOf).FirstOrDefault(m => m != null),
        _ => null
    };

    public static Type MemberType(Type itemType, string field)
    {
        var t = itemType;
        foreach (var part in (field ?? "").Split('.', StringSplitOptions.RemoveEmptyEntries))
        {
            var p = t?.GetProperty(part) ?? t?.GetInterfaces().Select(i => i.GetProperty(part)).FirstOrDefault(x => x != null);
            t = p?.PropertyType;
        }
        return t == null ? typeof(object) : Nullable.GetUnderlyingType(t) ?? t;
    }

    /// <summary>A text typed by the user, as a value of the member's type (the text itself if it does not convert).</summary>
    public static object Parse(string text, Type type)
    {
        if (string.IsNullOrEmpty(text)) return null;
        if (type == typeof(string) || type == typeof(object)) return text;
        try
        {
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type == typeof(DateTime)) return DateTime.Parse(text, System.Globalization.CultureInfo.CurrentCulture);
            return Convert.ChangeType(text, type, System.Globalization.CultureInfo.CurrentCulture);
        }
        catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException or ArgumentException)
        {
            return text;
        }
    }

    public static string Format(object v) => v switch
    {
        null => string.Empty,
        IFormattable f => f.ToString(null, System.Globalization.CultureInfo.CurrentCulture),
        _ => v.ToString()
    };
}
