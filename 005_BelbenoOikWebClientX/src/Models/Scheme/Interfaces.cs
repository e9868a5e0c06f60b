using static Belbeno.Oik.Web.ClientX.Models.Scheme.Util;

using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme;

public interface IAnalogElement
{
	string MainText { get; }

	void UpdateText();

	void UpdateColorIfChanged(SKColor newColor);
}

public interface IDeviceElement
{
	/// <summary>
	/// Write-only: implementers accept a default state, but the interface has no getter for it.
	/// </summary>
	byte DefaultState { set; }
}

public interface IXyComplexElement
{
	List<Xy> Xy { get; }
}

public interface IResizableElement
{
	void Resize();
}

public interface IDependableOnTopologyElement
{
	void UpdateTopology();
}
