/*
 * Contracts linking the oscillogram document and its catalog: the catalog gets its owner through
 * SetOwner, and the owner offers callbacks for the loaded catalog, downloading and opening.
 */
using AppBaseNs.UiServices;
using Caliburn.Micro;
using System.Threading.Tasks;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Chart.Documents.Oscillogram;

namespace Belbeno.Oik.Modules.Chart.Interfaces
{
    public interface IOscillogram : IDocument
    {
        void OnCatalogLoaded();
        Task DownloadOscillogram(OscillogramItem oscillogram);
        Task OpenOscillogram(OscillogramItem oscillogram);
    }
    public interface IOscillogramCatalog : IDocument
    {
        void SetOwner(IOscillogram owner);
        Task LoadCatalog();
    }
}
