/*
 * Contract for elements with one parameterless Resize method.
 */
namespace Belbeno.Oik.Modules.Scheme.Models
{
    public interface IResizableElement
    {
        void Resize();
    }
}
