using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Interfaces;

/// <summary>
/// Widget contract.
/// </summary>
public interface ITmAnalogGaugeCircleWidget : IWidget
{
}
