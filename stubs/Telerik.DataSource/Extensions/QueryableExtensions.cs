// Stand-in for Telerik.DataSource.Extensions: ToDataSourceResult filters, sorts, groups (as a sort) and pages a
// collection in memory as the request says.
using System.Collections;
using System.ComponentModel;

namespace Telerik.DataSource.Extensions;

public static class QueryableExtensions
{
    public static DataSourceResult ToDataSourceResult(this IEnumerable enumerable, DataSourceRequest request)
    {
        var items = enumerable.Cast<object>().Where(i => request.Filters.All(f => f.Matches(i))).ToList();
        IEnumerable<object> q = items;
        IOrderedEnumerable<object> ordered = null;
        // Groups are only sorted here: Telerik returns grouped data as group objects, while this
        // stub returns the flat, sorted items.
        foreach (var s in request.Groups.Cast<SortDescriptor>().Concat(request.Sorts))
        {
            Func<object, object> key = i => MemberAccess.Get(i, s.Member);
            var desc = s.SortDirection == ListSortDirection.Descending;
            ordered = ordered == null
                ? (desc ? q.OrderByDescending(key, Comparer<object>.Default) : q.OrderBy(key, Comparer<object>.Default))
                : (desc ? ordered.ThenByDescending(key, Comparer<object>.Default) : ordered.ThenBy(key, Comparer<object>.Default));
        }
        q = ordered ?? q;
        if (request.PageSize > 0)
        {
            q = q.Skip(Math.Max(0, request.Page - 1) * request.PageSize).Take(request.PageSize);
        }
        return new DataSourceResult { Data = q.ToList(), Total = items.Count };
    }
}
