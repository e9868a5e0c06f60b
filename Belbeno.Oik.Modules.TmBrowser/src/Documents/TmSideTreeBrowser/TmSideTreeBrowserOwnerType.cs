/*
 * Enum of four values; Unknown is zero, so it is the default.
 */
namespace Belbeno.Oik.Modules.TmBrowser.Documents.TmSideTreeBrowser;

public enum TmSideTreeBrowserOwnerType
{
	Unknown,
	Scheme,
	Graph,
	TmTagListsEditor
}
