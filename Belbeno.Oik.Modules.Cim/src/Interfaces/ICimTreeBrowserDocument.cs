/*
 * Marker contract that adds no members of its own to IDocument.
 */
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Cim.Interfaces;

public interface ICimTreeBrowserDocument : IDocument
{
}
