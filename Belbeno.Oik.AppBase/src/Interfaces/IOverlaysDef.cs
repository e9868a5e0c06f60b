/*
 * Overlay definition held as XML text and also obtainable as an XDocument.
 */
using System.Xml.Linq;

namespace AppBaseNs.Interfaces
{
    public interface IOverlaysDef
    {
        string XmlContent { get; }

        XDocument GetXDocument();
    }
}
