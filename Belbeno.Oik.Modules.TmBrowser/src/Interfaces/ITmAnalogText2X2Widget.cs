using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Interfaces;

/// <summary>
/// Widget contract.
/// </summary>
public interface ITmAnalogText2X2Widget : IWidget
{
}
