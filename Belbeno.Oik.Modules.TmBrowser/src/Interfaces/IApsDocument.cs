using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Interfaces;

/// <summary>
/// Alarm signals present or not acknowledged.
/// </summary>
public interface IApsDocument : IDocument
{
}
