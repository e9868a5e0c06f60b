/*
 * View side of the bars manager, which receives its loaded view model.
 */
namespace AppBaseNs.Interfaces
{
    public interface IBarsManagerDocumentView
    {
        void OnModelLoaded(IBarsManagerDocument viewModel);
    }
}
