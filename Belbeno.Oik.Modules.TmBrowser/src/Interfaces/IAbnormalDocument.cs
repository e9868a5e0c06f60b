using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Interfaces;

/// <summary>
/// Signals in abnormal state.
/// </summary>
public interface IAbnormalDocument : IDocument
{
}
