/*
 * Device element whose byte default state can only be set, not read.
 */
namespace Belbeno.Oik.Modules.Scheme.SchemeModel
{
	public interface IDeviceElement
	{
		byte DefaultState { set; }
	}
}
