/*
 * Element property identifiers for scripts, numbered from 0 in declaration order.
 */
namespace Belbeno.Oik.Modules.Scheme.SchemeModel
{
	public enum SchemeScriptProp
	{
		Z, 
		X, 
		Y,
		X1, 
		X2, 
		Y1, 
		Y2,
		IsMirrored,
		RotateAngle,
		ScalePower,
		Color,
		BgColor,
		BorderColor,
		Text,
		IsHidden,
		ArePointerEventsDisabled
	}
}
