/*
 * Command level values: ContextMenu is 0, the default, and Click is 1.
 */
namespace Belbeno.Oik.Modules.Scheme.SvgModel
{
	public enum ElementCommandLevel
	{
		ContextMenu, 
		Click
	}
}
