/*
 * Prompts the user for an integer, with an optional unit label. On each render the view focuses
 * its Value control and moves the caret past the existing content. The view model is a new MEF
 * instance for each import. SetOptions fills it, and Value carries the answer back to the caller.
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
    /// Логика взаимодействия для PromptIntDialogView.xaml
    /// </summary>
    public partial class PromptIntDialogView : UserControl
    {
        public PromptIntDialogView()
        {
            this.InitializeComponent();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            Value.Focus();
            // A zero-length selection that starts at the content length leaves the caret after the
            // last digit.
            Value.Select(Value.ContentText.Length, 0);
        }
    }

    [Export(typeof(IPromptIntDialog))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class PromptIntDialogViewModel : DialogBase, IPromptIntDialog
    {
        public int Value
        {
            get { return _value; }
            set { this.SetPropertyValue(ref _value, value); }
        }

        private int _value;
        /// <summary>
        /// The setter is private, so Unit is assigned only through SetOptions, copied from options
        /// unchanged.
        /// </summary>
        public string Unit
        {
            get { return _unit; }
            private set { this.SetPropertyValue(ref _unit, value); }
        }

        private string _unit;
        public override DialogOptions GetDialogOptions()
        {
            return new DialogOptions(DialogHeaderType.NormalHeader) { CloseWhenEnter = true };
        }
        public IPromptIntDialog SetOptions(PromptIntDialogOptions options)
        {
            Content = options.Content;
            // Missing captions fall back to the Russian defaults for OK and Cancel, while
            // DefaultValue and Unit are copied without any fallback.
            OkButtonContent = options.OkButtonContent ?? "ОК";
            CancelButtonContent = options.CancelButtonContent ?? "Отмена";
            Value = options.DefaultValue;
            Unit = options.Unit;
            return this;
        }
    }
}
