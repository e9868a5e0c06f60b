/*
 * Contract for scheme elements with a single parameterless UpdateText method.
 */
namespace Belbeno.Oik.Modules.Scheme.Models
{
    public interface IAnalogElement
    {
        void UpdateText();
    }
}
