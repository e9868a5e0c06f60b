/*
 * View contract through which the profiles manager moves focus to the new-name box.
 */
namespace AppBaseNs.Interfaces
{
    public interface IUiProfilesManagerDocumentView
    {
        void SetFocusToNewNameTextBox();
    }
}
