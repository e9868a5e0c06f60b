/*
 * Opens a scheme document at a stored position and zoom, and can highlight one element by Guid or
 * a telemetry address.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;

namespace Belbeno.Oik.Web.ClientX.Models;

public class CimSchemeContext : DocumentContext
{
    public float X { get; set; }

    public float Y { get; set; }

    public float Scale { get; set; }
    
    public Guid? ElementToHighlight { get; set; }
    
    public TmAddr? TmAddrToHighlight { get; set; }
}
