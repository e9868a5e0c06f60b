namespace Belbeno.Oik.Modules.Scheme.SchemeModel
{
	/// <summary>
	/// An element placed by its centre X, Y (bound and drawing are anchored there), unlike the
	/// elements spanning X1, Y1 to X2, Y2.
	/// </summary>
	public interface IXyElement
	{
	}

	/// <summary>
	/// A grounding device: the normally-off mark follows the grounding setting, not the non-grounding one.
	/// </summary>
	public interface IGroundingDeviceElement
	{
	}
}
