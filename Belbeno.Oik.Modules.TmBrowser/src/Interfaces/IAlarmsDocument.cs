using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Interfaces;

/// <summary>
/// Active analog limit alarms.
/// </summary>
public interface IAlarmsDocument : IDocument
{
}
