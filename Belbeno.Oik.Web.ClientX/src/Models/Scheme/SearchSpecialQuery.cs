/*
 * A mutable pair of a special query kind and its integer value.
 */
using Belbeno.Oik.Web.ClientX.Util;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme;

public class SearchSpecialQuery
{
    public SearchSpecialQueryType Type { get; set; }
    public int Value { get; set; }
}
