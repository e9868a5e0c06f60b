/*
 * Holds one XML definition as raw text and as a parsed XDocument, set independently.
 */
using System.Xml.Linq;

namespace AppBaseNs.Interfaces
{
    public class CustomDef
    {
        public string XmlContent { get; set; }
        public XDocument XDocument { get; set; }
    }
}
