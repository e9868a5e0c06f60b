/*
 * Elements implementing this expose a single UpdateTopology refresh hook.
 */
namespace Belbeno.Oik.Modules.Scheme.SchemeModel
{
	public interface IDependableOnTopologyElement
	{
		void UpdateTopology();
	}
}
