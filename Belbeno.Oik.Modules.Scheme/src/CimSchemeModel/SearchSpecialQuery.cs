using System;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel;

/// <summary>
/// Специальный запрос поиска по CIM-схеме ("id:&lt;guid&gt;" или "type:&lt;int&gt;")
/// </summary>
public class SearchSpecialQuery {
    public SearchSpecialQueryType Type { get; set; }
    public Guid GuidValue { get; set; }
    public int IntValue { get; set; }
}
