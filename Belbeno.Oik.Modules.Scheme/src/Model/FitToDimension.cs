/*
 * Fit targets width, height or window; values start at 1, leaving 0 unnamed.
 */
namespace Belbeno.Oik.Modules.Scheme.Model
{
	public enum FitToDimension
	{
		Width = 1, Height = 2, Window = 3
	}
}
