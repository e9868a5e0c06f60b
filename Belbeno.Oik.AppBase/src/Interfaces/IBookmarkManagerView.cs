/*
 * View contract given its bookmark manager document; can also focus its new-name input.
 */
namespace AppBaseNs.Interfaces;

public interface IBookmarkManagerView
{
    void OnModelLoaded(IBookmarkManagerDocument viewModel);
    void SetFocusToNewNameTextBox();
}
