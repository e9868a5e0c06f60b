using System;

namespace AppBaseNs.Interfaces
{
    /// <summary>How a CIM scheme document opens: the element or telemetry address to highlight (as SchemeContext for schemes).</summary>
    public class CimSchemeContext
    {
        public Guid ElementToHighlight { get; set; }
        public string ElementNameToHighlight { get; set; }
        public Belbeno.Oik.Tm.Interfaces.TmAddr TmAddrToHighlight { get; set; }
    }
}
