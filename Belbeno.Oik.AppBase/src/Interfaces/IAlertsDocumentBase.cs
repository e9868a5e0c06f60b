/*
 * Alerts document with three presets that reset its view filter.
 */
namespace AppBaseNs.Interfaces
{
    public interface IAlertsDocumentBase : IDocument
    {
        void ResetViewFilterToImportance3();
        void ResetViewFilterToHasTmStatus();
        void ResetViewFilterToHasTmAnalog();
    }
}
