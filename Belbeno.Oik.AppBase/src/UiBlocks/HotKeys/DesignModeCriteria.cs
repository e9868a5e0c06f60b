/*
 * Design mode condition: none, design mode only, or outside design mode only.
 */
namespace AppBaseNs.UiBlocks.HotKeys
{
	public enum DesignModeCriteria
	{
		None,
		DesignOnly,
		NoDesignOnly
	}
}
