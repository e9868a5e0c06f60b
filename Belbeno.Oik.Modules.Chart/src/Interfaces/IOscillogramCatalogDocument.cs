/*
 * Declares a document that receives an owning oscillogram document and loads a catalog
 * asynchronously.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Chart.Interfaces
{
    public interface IOscillogramCatalogDocument : IDocument
    {
        void SetOwner(IOscillogramDocument owner);

        Task LoadCatalog();
    }
}
