/*
 * Holds per-load state: whether invalid tag slots are kept, the infrastructure, the XML root, and
 * the atom element being read.
 */
using System.Xml.Linq;
using AppBaseNs.Interfaces;


namespace Belbeno.Oik.Modules.Map.Documents.Common;


public class LoadingContext
{
   public bool IncludeInvalidData { get; set; }


   public IInfrastructure? Infr { get; set; }


   public XElement? RootElement { get; set; }


   public XElement? AtomElement { get; set; }
}
