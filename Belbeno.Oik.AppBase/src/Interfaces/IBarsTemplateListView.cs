/*
 * View contract that lets a bars template list focus its new-name box.
 */
namespace AppBaseNs.Interfaces
{
    public interface IBarsTemplateListView
    {
        void SetFocusToNewNameTextBox();
    }
}
