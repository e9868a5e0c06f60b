/*
 * Bookmark manager view that receives its loaded view model and can focus the new-name box.
 */
namespace AppBaseNs.Interfaces
{
    public interface IBookmarkManagerDocumentView
    {
        void OnModelLoaded(IBookmarkManagerDocument viewModel);
        void SetFocusToNewNameTextBox();
    }
}
