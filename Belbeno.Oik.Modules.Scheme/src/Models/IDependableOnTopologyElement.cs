/*
 * Contract for scheme elements with one method, UpdateTopology, which takes no arguments.
 */
namespace Belbeno.Oik.Modules.Scheme.Models
{
    public interface IDependableOnTopologyElement
    {
        void UpdateTopology();
    }
}
