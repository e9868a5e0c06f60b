/*
 * Prompts the user for one text value, with an optional extra toggle. On each render the view
 * focuses its Value text box and moves the caret to the end of the current text. The view model
 * holds the text and the toggle state. SetOptions fills it before the dialog is shown, and it
 * returns the text and toggle state as the result.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AppBaseNs.Interfaces;
using Tin.Core;

namespace AppBaseNs.Ui.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для PromptStringDialogView.xaml
    /// </summary>
    public partial class PromptStringDialogView : UserControl
    {
        public PromptStringDialogView()
        {
            this.InitializeComponent();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            Value.Focus();
            // Setting CaretIndex to Text.Length puts the caret after the last character; for the
            // text "abc" the index becomes 3.
            Value.CaretIndex = Value.Text.Length;
        }
    }

    [Export(typeof(IPromptStringDialog))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class PromptStringDialogViewModel : DialogBase, IPromptStringDialog
    {
        public string Value
        {
            get { return _value; }
            set { this.SetPropertyValue(ref _value, value); }
        }

        private string _value;
        /// <summary>
        /// Unlike the float prompt, this view model gives ExtraToggleContent a public setter, so a
        /// caller can change the label after SetOptions.
        /// </summary>
        public string ExtraToggleContent
        {
            get { return _extraToggleContent; }
            set { this.SetPropertyValue(ref _extraToggleContent, value); }
        }
        private string _extraToggleContent;
        public bool ExtraToggleValue
        {
            get { return _extraToggleValue; }
            set { this.SetPropertyValue(ref _extraToggleValue, value); }
        }
        private bool _extraToggleValue;
        public override DialogOptions GetDialogOptions()
        {
            return new DialogOptions(DialogHeaderType.NormalHeader) { CloseWhenEnter = true };
        }

        public IPromptStringDialog SetOptions(PromptStringDialogOptions options)
        {
            Content = options.Content;
            OkButtonContent = options.OkButtonContent ?? "ОК";
            CancelButtonContent = options.CancelButtonContent ?? "Отмена";
            // DefaultValue and both toggle fields are copied as given, with no fallback; only the
            // captions get defaults.
            Value = options.DefaultValue;
            ExtraToggleContent = options.ExtraToggleContent;
            ExtraToggleValue = options.ExtraToggleDefaultValue;
            return this;
        }
    }
}
