/*
 * View contract handed an IBarsManagerDocument through its OnModelLoaded callback.
 */
namespace AppBaseNs.Interfaces;

public interface IBarsManagerView
{
    void OnModelLoaded(IBarsManagerDocument viewModel);
}
