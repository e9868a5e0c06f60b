/*
 * Wraps a single TmAddr together with a name.
 */
using System.Windows;
using Belbeno.Oik.Tm.Interfaces;

namespace AppBaseNs.DataServices
{
    public class EventAggregatorTmAddr
    {
        public TmAddr TmAddr { get; set; }
        public string Name { get; set; }
    }
}
