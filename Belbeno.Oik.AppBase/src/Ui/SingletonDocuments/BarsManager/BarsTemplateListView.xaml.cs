/*
 * Code-behind for the template list view; it selects the new-template name box and gives it focus
 * on request.
 */
using AppBaseNs.Interfaces;

namespace AppBaseNs.Ui.SingletonDocuments.BarsManager;

public partial class BarsTemplateListView : IBarsTemplateListView
{
    public BarsTemplateListView()
    {
        InitializeComponent();
    }

    public void SetFocusToNewNameTextBox()
    {
        NewNameTextBox.SelectAll();
        NewNameTextBox.Focus();
    }
}
