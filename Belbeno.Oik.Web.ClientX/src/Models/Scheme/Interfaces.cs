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

/// <summary>
/// An element placed by its centre (X, Y) and drawn within Width by Height around it; the others
/// are placed by their corners X1, Y1 to X2, Y2.
/// </summary>
public interface IXyElement
{
}

/// <summary>
/// A grounding device (ground disconnector, short circuitor): its normal-off mark has its own
/// visibility setting, and highlighting of normal-off statuses passes it by.
/// </summary>
public interface IGroundingDeviceElement
{
}
