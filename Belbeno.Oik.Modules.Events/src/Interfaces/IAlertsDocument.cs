using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Events.Interfaces
{
    /// <summary>
    /// Монитор тревог (306); widgets reset its view filter when they open it.
    /// </summary>
    public interface IAlertsDocument : IDocument, IAlertsDocumentBase
    {
    }
}
