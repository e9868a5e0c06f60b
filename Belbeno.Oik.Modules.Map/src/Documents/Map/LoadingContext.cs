/*
 * Carries the infrastructure, the parsed root element and the current atom element between loading
 * steps.
 */
using System.Xml.Linq;
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Map.Documents.Map
{
    public class LoadingContext
    {
        public IInfrastructure Infr { get; set; }

        public XElement RootElement { get; set; }

        public XElement AtomElement { get; set; }
    }
}
