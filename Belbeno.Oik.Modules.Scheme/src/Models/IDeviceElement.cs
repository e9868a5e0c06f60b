/*
 * Contract for device elements that exposes a write-only byte DefaultState property.
 */
namespace Belbeno.Oik.Modules.Scheme.Models
{
    public interface IDeviceElement
    {
        byte DefaultState { set; }
    }
}
