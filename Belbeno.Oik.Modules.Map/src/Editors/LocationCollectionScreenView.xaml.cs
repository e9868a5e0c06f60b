/*
 * View code-behind whose dialog hooks push the text box into its binding source on OK and then
 * report the text box's validation state.
 */
using System;
using System.Windows.Controls;
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Map.Editors
{
    internal partial class LocationCollectionScreenView : UserControl, IDialogSupport
    {
        public LocationCollectionScreenView()
        {
            InitializeComponent();
        }

        public bool IsNoExitByOk => false;

        public void OnOkBegin()
        {
            // UpdateSource writes any text still pending in the box to the bound source, so its
            // validation runs before HasErrors is asked.
            var bexp = TextBoxElement.GetBindingExpression(TextBox.TextProperty);
            // With no binding on the text box, there is nothing to push.
            if (bexp == null)
                return;
            bexp.UpdateSource();
            var hasError = bexp.HasError;
            var hasValidationError = bexp.HasValidationError;
        }

        public bool HasErrors()
        {
            // Reflects WPF validation on the text box, which the UpdateSource in OnOkBegin brings
            // up to date.
            return Validation.GetHasError(TextBoxElement);
        }

        public bool ShowException(Exception exception)
        {
            return false;
        }
    }
}
