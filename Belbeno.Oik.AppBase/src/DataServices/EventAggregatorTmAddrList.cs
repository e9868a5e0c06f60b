/*
 * Wraps a list of TmAddr values in a single object.
 */
using System.Collections.Generic;

using Belbeno.Oik.Tm.Interfaces;

namespace AppBaseNs.DataServices
{
    public class EventAggregatorTmAddrList
    {
        public List<TmAddr> TmAddrList { get; set; }
    }
}
