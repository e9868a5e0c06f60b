/*
 * Binding editor mode where Add is 0 and therefore the default.
 */
namespace Belbeno.Oik.Modules.Scheme.SchemeModel
{
	public enum SchemeSpecialBindingEditorMode
	{
		Add,
		Update
	}
}
