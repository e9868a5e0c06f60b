/*
 * Declares an oscillogram document that gets a catalog-loaded callback and downloads or opens
 * OscillogramItem entries asynchronously.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Chart.Documents.Oscillogram;

namespace Belbeno.Oik.Modules.Chart.Interfaces
{
    public interface IOscillogramDocument : IDocument
    {
        void OnCatalogLoaded();
        
        Task DownloadOscillogram(OscillogramItem oscillogram);
        
        Task OpenOscillogram(OscillogramItem oscillogram);
    }
}
