using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Interfaces;

/// <summary>
/// Widget contract.
/// </summary>
public interface ITmStatusIndicator2X1Widget : IWidget
{
}
