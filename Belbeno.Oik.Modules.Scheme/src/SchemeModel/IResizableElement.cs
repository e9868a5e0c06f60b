/*
 * Scheme element contract with a single parameterless Resize method.
 */
namespace Belbeno.Oik.Modules.Scheme.SchemeModel
{
	public interface IResizableElement
	{
		void Resize();
	}
}
