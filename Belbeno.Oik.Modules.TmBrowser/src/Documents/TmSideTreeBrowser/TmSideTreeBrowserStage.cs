/*
 * Enum of three values; Channels is zero, so it is the default.
 */
namespace Belbeno.Oik.Modules.TmBrowser.Documents.TmSideTreeBrowser;

public enum TmSideTreeBrowserStage
{
	Channels,
	Rtus,
	Tags
}
