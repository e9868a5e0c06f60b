/*
 * View that receives its IMainWindow model and exposes DoStep1 and DoStep2.
 */
namespace AppBaseNs.Interfaces;

internal interface IMainWindowView
{
    void OnModelLoaded(IMainWindow viewModel);

    void DoStep1();
    void DoStep2();
}
