/*
 * Enumerations for SVG element commands, fitting and mouse buttons.
 */
namespace Belbeno.Oik.Web.ClientX.Models.Svg;

public enum ElementCommandLevel
{
	ContextMenu,
	Click
}

public enum FitToDimension
{
	/// <summary>
	/// Starts at 1, so the zero default matches no member.
	/// </summary>
	Width = 1,
	Height,
	Window
}

public enum MouseButtonType
{
	Left,
	Middle,
	Right
}
