/*
 * Dialog view that edits a location in one text box, reports its validation errors to the dialog
 * host and pushes pending text into the binding source before OK.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using AppBaseNs.Interfaces;


namespace Belbeno.Oik.Modules.Map.Editors
{
    internal partial class LocationScreenView : UserControl, IDialogSupport
    {
        public LocationScreenView()
        {
            this.InitializeComponent();
        }


        public bool IsNoExitByOk => false;
        public void OnOkBegin()
        {
            // Required to prevent unwanted-unsaved-changes after dialog confirm
            BindingExpression textBoxBindingExpression = TextBoxElement.GetBindingExpression(TextBox.TextProperty);
            // The null check covers a text box that has no binding.
            textBoxBindingExpression?.UpdateSource();
        }

        public bool HasErrors() => Validation.GetHasError(TextBoxElement);

        /// <summary>
        /// Returning false leaves the exception to the caller.
        /// </summary>
        public bool ShowException(Exception exception) => false;
    }
}
