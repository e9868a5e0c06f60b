// Stand-in for Telerik.DataSource: the filter, sort and group descriptors, the request and result of a data
// operation, with the filter test each descriptor applies to an item (member read by reflection).
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Telerik.DataSource;

public enum FilterOperator
{
    IsLessThan, IsLessThanOrEqualTo, IsEqualTo, IsNotEqualTo, IsGreaterThanOrEqualTo, IsGreaterThan,
    StartsWith, EndsWith, Contains, IsContainedIn, DoesNotContain,
    IsNull, IsNotNull, IsEmpty, IsNotEmpty, IsNullOrEmpty, IsNotNullOrEmpty
}

public enum FilterCompositionLogicalOperator { And, Or }

/// <summary>
/// Telerik's IFilterDescriptor builds a LINQ expression through CreateFilterExpression; this stub
/// instead tests each item directly through Matches, so filtering runs in memory.
/// </summary>
public interface IFilterDescriptor
{
    bool Matches(object item);
}

public class FilterDescriptorCollection : Collection<IFilterDescriptor>
{
}

public class FilterDescriptor : IFilterDescriptor
{
    public FilterDescriptor() { }

    public FilterDescriptor(string member, FilterOperator filterOperator, object filterValue)
    {
        Member = member;
        Operator = filterOperator;
        Value = filterValue;
    }

    public string Member { get; set; }
    public Type MemberType { get; set; }
    public FilterOperator Operator { get; set; }
    public object Value { get; set; }

    /// <summary>Tells whether this descriptor filters anything: a comparison with no value does not.</summary>
    public bool IsActive => Value != null || Operator is FilterOperator.IsNull or FilterOperator.IsNotNull
        or FilterOperator.IsEmpty or FilterOperator.IsNotEmpty or FilterOperator.IsNullOrEmpty or FilterOperator.IsNotNullOrEmpty;

    public bool Matches(object item)
    {
        var v = MemberAccess.Get(item, Member);
        switch (Operator)
        {
            case FilterOperator.IsNull: return v == null;
            case FilterOperator.IsNotNull: return v != null;
            case FilterOperator.IsEmpty: return v is string { Length: 0 };
            case FilterOperator.IsNotEmpty: return v is not string { Length: 0 };
            case FilterOperator.IsNullOrEmpty: return string.IsNullOrEmpty(v?.ToString());
            case FilterOperator.IsNotNullOrEmpty: return !string.IsNullOrEmpty(v?.ToString());
        }
        const StringComparison cmp = StringComparison.OrdinalIgnoreCase;
        switch (Operator)
        {
            case FilterOperator.StartsWith: return Str(v).StartsWith(Str(Value), cmp);
            case FilterOperator.EndsWith: return Str(v).EndsWith(Str(Value), cmp);
            case FilterOperator.Contains: return Str(v).Contains(Str(Value), cmp);
            case FilterOperator.DoesNotContain: return !Str(v).Contains(Str(Value), cmp);
            case FilterOperator.IsContainedIn: return Str(Value).Contains(Str(v), cmp);
        }
        var c = Compare(v, Value);
        return Operator switch
        {
            FilterOperator.IsEqualTo => c == 0,
            FilterOperator.IsNotEqualTo => c != 0,
            FilterOperator.IsLessThan => c < 0,
            FilterOperator.IsLessThanOrEqualTo => c <= 0,
            FilterOperator.IsGreaterThan => c > 0,
            FilterOperator.IsGreaterThanOrEqualTo => c >= 0,
            _ => true
        };
    }

    private string Str(object o) => Convert.ToString(o, CultureInfo.CurrentCulture) ?? string.Empty;

    private int Compare(object a, object b)
    {
        if (a == null || b == null) return a == null && b == null ? 0 : a == null ? -1 : 1;
        if (a is string || b is string)
            return string.Compare(Str(a), Str(b), StringComparison.OrdinalIgnoreCase);
        try
        {
            var target = b.GetType();
            if (target.IsEnum) target = Enum.GetUnderlyingType(target);
            var ca = a is IConvertible ? Convert.ChangeType(a, target, CultureInfo.InvariantCulture) : a;
            var cb = target == b.GetType() ? b : Convert.ChangeType(b, target, CultureInfo.InvariantCulture);
            return ca is IComparable x ? x.CompareTo(cb) : Equals(ca, cb) ? 0 : 1;
        }
        catch (Exception ex) when (ex is InvalidCastException or FormatException or OverflowException or ArgumentException)
        {
            return Equals(a, b) ? 0 : string.Compare(Str(a), Str(b), StringComparison.Ordinal);
        }
    }
}

public class CompositeFilterDescriptor : IFilterDescriptor
{
    public FilterCompositionLogicalOperator LogicalOperator { get; set; }
    public FilterDescriptorCollection FilterDescriptors { get; set; } = new();

    /// <summary>An empty composite lets every item through.</summary>
    public bool Matches(object item)
    {
        var active = FilterDescriptors.Where(f => f is not FilterDescriptor fd || fd.IsActive).ToList();
        if (active.Count == 0) return true;
        return LogicalOperator == FilterCompositionLogicalOperator.Or
            ? active.Any(f => f.Matches(item))
            : active.All(f => f.Matches(item));
    }
}

public class SortDescriptor
{
    public string Member { get; set; }
    public ListSortDirection SortDirection { get; set; }
}

public class GroupDescriptor : SortDescriptor
{
    public Type MemberType { get; set; }
}

/// <summary>
/// Telerik's DataSourceRequest also carries aggregate descriptors, which this stub lacks.
/// </summary>
public class DataSourceRequest
{
    public int Page { get; set; } = 1;
    public int PageSize { get; set; }
    public IList<IFilterDescriptor> Filters { get; set; } = new List<IFilterDescriptor>();
    public IList<SortDescriptor> Sorts { get; set; } = new List<SortDescriptor>();
    public IList<GroupDescriptor> Groups { get; set; } = new List<GroupDescriptor>();
}

/// <summary>
/// Telerik's DataSourceResult also has AggregateResults and Errors, which are missing here.
/// </summary>
public class DataSourceResult
{
    public IEnumerable Data { get; set; }
    public int Total { get; set; }
}

/// <summary>Reads a member (or a dotted path of members) of an item by reflection.</summary>
public static class MemberAccess
{
    public static object Get(object item, string member)
    {
        if (item == null || string.IsNullOrEmpty(member)) return item;
        object cur = item;
        foreach (var part in member.Split('.'))
        {
            if (cur == null) return null;
            var t = cur.GetType();
            var p = t.GetProperty(part, BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
            if (p != null) { cur = p.GetValue(cur); continue; }
            var f = t.GetField(part, BindingFlags.Public | BindingFlags.Instance);
            if (f != null) { cur = f.GetValue(cur); continue; }
            var ip = t.GetInterfaces().Select(i => i.GetProperty(part)).FirstOrDefault(x => x != null);
            cur = ip?.GetValue(cur);
        }
        return cur;
    }
}
