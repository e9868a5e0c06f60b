/*
 * Prompts the user for a password without binding the secret to a view-model property. Unlike the
 * other prompt dialogs, it derives from Document and declares its own caption properties.
 * OnViewLoaded stores a reference to the view. DoOk and DoCancel then read or discard the password
 * box through that reference, empty it, and close the dialog with true or false, leaving the
 * outcome in Value.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Tin.Core;

namespace AppBaseNs.Ui.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для PromptPasswordDialogView.xaml
    /// </summary>
    public partial class PromptPasswordDialogView : UserControl
    {
        public PromptPasswordDialogView()
        {
            this.InitializeComponent();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // Each render pass empties the password box before giving it focus.
            Password.Clear();
            Password.Focus();
        }

        /// <summary>
        /// Internal, so only code in this assembly can read or clear the PasswordBox content.
        /// </summary>
        internal string GetPassword()
        {
            return Password.Password;
        }

        internal void ClearPassword()
        {
            Password.Clear();
        }
    }

    [Export(typeof (IPromptPasswordDialog))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class PromptPasswordDialogViewModel : Document, IPromptPasswordDialog
    {
        /// <summary>
        /// Set by OnViewLoaded; it stays null if the loaded view is not a PromptPasswordDialogView,
        /// and both DoOk and DoCancel require it to be set.
        /// </summary>
        private PromptPasswordDialogView _view;

        public string Content
        {
            get { return _content; }
            set { this.SetPropertyValue(ref _content, value); }
        }

        private string _content;

        public string OkButtonContent
        {
            get { return _okButtonContent; }
            set { this.SetPropertyValue(ref _okButtonContent, value); }
        }

        private string _okButtonContent = "Ок";

        public string CancelButtonContent
        {
            get { return _cancelButtonContent; }
            set { this.SetPropertyValue(ref _cancelButtonContent, value); }
        }

        private string _cancelButtonContent = "Отмена";

        /// <summary>
        /// Null until DoOk or DoCancel runs; after that it holds the entered password or an empty
        /// string.
        /// </summary>
        public string Value { get; private set; }

        public override DialogOptions GetDialogOptions()
        {
            return new DialogOptions(DialogHeaderType.NormalHeader) { CloseWhenEnter = true};
        }

        protected override void OnViewLoaded(object view)
        {
            _view = view as PromptPasswordDialogView;
            base.OnViewLoaded(view);
        }

        public T SetValidationHandler<T>(Func<T, bool> validationHandler) where T : class, IDialogDocument
        {
            return this as T;
        }

        public IPromptPasswordDialog SetOptions(PromptPasswordDialogOptions options)
        {
            Content = options.Content;
            OkButtonContent = options.OkButtonContent ?? "ОК";
            CancelButtonContent = options.CancelButtonContent ?? "Отмена";
            return this;
        }

        /// <summary>
        /// The password is read before the box is cleared, because clearing first would leave Value
        /// empty; the dialog then closes with a true result.
        /// </summary>
        public void DoOk()
        {
            Value = _view.GetPassword();
            _view.ClearPassword();
            TryClose(true);
        }

        /// <summary>
        /// Sets Value to an empty string rather than leaving an earlier result, clears the box, and
        /// closes with false.
        /// </summary>
        public void DoCancel()
        {
            Value = string.Empty;
            _view.ClearPassword();
            TryClose(false);
        }
    }
}
