using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Interfaces;

/// <summary>
/// Compact telemetry browser (502), split document.
/// </summary>
public interface ITmTagsCompact : IDocument
{
}
