using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Interfaces;

/// <summary>
/// Widget contract.
/// </summary>
public interface ITmAnalogGaugeLinearVert1X1Widget : IWidget
{
}
