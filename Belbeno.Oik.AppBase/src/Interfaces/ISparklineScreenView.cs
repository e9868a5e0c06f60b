/*
 * View side of the sparkline screen: receives its model on load and redraws on request.
 */
namespace AppBaseNs.Interfaces
{
    public interface ISparklineScreenView
    {
        void OnModelLoaded(ISparklineScreen viewModel);

        void Redraw();
    }
}
