/*
 * Holds a dragged anchor point and a flag for whether its anchor list changed; both are fixed at
 * construction.
 */
using Belbeno.Oik.Modules.Map.Documents.Common;

namespace Belbeno.Oik.Modules.Map.Model;

internal class AnchorDragContext
{
	public AnchorPoint Anchor { get; }
	public bool IsAnchorListChanged { get; }


	public AnchorDragContext(AnchorPoint anchor, bool isAnchorListChanged)
	{
		Anchor = anchor;
		IsAnchorListChanged = isAnchorListChanged;
	}
}
