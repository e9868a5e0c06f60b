/*
 * View side of the map document, which receives the loaded view model and disposes of the map.
 */
namespace Belbeno.Oik.Modules.Map.Interfaces
{
    public interface IMapVzDocumentView
    {
        void OnModelLoaded(IMapVzDocument viewModel);

        void DisposeMap();
    }
}
