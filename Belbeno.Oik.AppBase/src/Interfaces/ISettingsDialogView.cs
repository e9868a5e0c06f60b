/*
 * View that receives the settings dialog model through OnModelLoaded.
 */
namespace AppBaseNs.Interfaces
{
    public interface ISettingsDialogView
    {
        void OnModelLoaded(ISettingsDialogBase viewModel);
    }
}
