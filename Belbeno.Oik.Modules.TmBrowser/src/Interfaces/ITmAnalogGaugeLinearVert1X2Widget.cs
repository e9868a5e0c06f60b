using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Interfaces;

/// <summary>
/// Widget contract.
/// </summary>
public interface ITmAnalogGaugeLinearVert1X2Widget : IWidget
{
}
