/*
 * View callbacks: receives the loaded manager view model and focuses the new-name text box.
 */
using Belbeno.Oik.Modules.TmBrowser.DataPresentation;

namespace Belbeno.Oik.Modules.TmBrowser.Interfaces;

public interface ITmTagListsManagerView
{
    void OnModelLoaded(ITmTagListsManager viewModel);
    void SetFocusToNewNameTextBox();
}
