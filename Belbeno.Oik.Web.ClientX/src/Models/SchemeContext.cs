/*
 * Opens a scheme at a position and zoom, optionally on a numbered page, highlighting an element by
 * integer id or a telemetry address.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;

namespace Belbeno.Oik.Web.ClientX.Models;

public class SchemeContext : DocumentContext
{
    public int? PageId { get; set; }

    public float X { get; set; }

    public float Y { get; set; }

    public float Scale { get; set; }
    
    public int? ElementToHighlight { get; set; }
    
    public TmAddr? TmAddrToHighlight { get; set; }
}
