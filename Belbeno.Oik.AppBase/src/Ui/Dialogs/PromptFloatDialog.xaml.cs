/*
 * Prompts the user for a floating-point number, with an optional precision, unit label and extra
 * toggle. On each render the view focuses its Value control and puts the caret after the existing
 * content. The view model is filled by SetOptions and exposes Value and ExtraToggleValue as the
 * two results a caller can also set. Precision, Unit and ExtraToggleContent can be set only from
 * inside the class.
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
    /// Логика взаимодействия для PromptFloatDialogView.xaml
    /// </summary>
    public partial class PromptFloatDialogView : UserControl
    {
        public PromptFloatDialogView()
        {
            this.InitializeComponent();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // Select is called with the content length as the start and a length of zero, which
            // places the caret after the last character, so typing continues the shown number.
            Value.Focus();
            Value.Select(Value.ContentText.Length, 0);
        }
    }

    [Export(typeof(IPromptFloatDialog))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class PromptFloatDialogViewModel : DialogBase, IPromptFloatDialog
    {
        public override DialogOptions GetDialogOptions()
        {
            return new DialogOptions(DialogHeaderType.NormalHeader) { CloseWhenEnter = true };
        }

        public float Value
        {
            get { return _value; }
            set { this.SetPropertyValue(ref _value, value); }
        }

        private float _value;
        /// <summary>
        /// Precision, Unit and ExtraToggleContent have private setters, so outside code changes
        /// them only through SetOptions.
        /// </summary>
        public int Precision
        {
            get { return _precision; }
            private set { this.SetPropertyValue(ref _precision, value); }
        }

        private int _precision;
        public string Unit
        {
            get { return _unit; }
            private set { this.SetPropertyValue(ref _unit, value); }
        }

        private string _unit;

        public string ExtraToggleContent
        {
            get { return _extraToggleContent; }
            private set { this.SetPropertyValue(ref _extraToggleContent, value); }
        }
        private string _extraToggleContent;
        public bool ExtraToggleValue
        {
            get { return _extraToggleValue; }
            set { this.SetPropertyValue(ref _extraToggleValue, value); }
        }
        private bool _extraToggleValue;
        /// <summary>
        /// Copies each option into the view model and returns this for chaining. Only the two
        /// button captions get a fallback. DefaultValue, Precision, Unit and both toggle fields are
        /// taken exactly as given.
        /// </summary>
        public IPromptFloatDialog SetOptions(PromptFloatDialogOptions options)
        {
            Content = options.Content;
            OkButtonContent = options.OkButtonContent ?? "ОК";
            CancelButtonContent = options.CancelButtonContent ?? "Отмена";
            Value = options.DefaultValue;
            Precision = options.Precision;
            Unit = options.Unit;
            ExtraToggleContent = options.ExtraToggleContent;
            ExtraToggleValue = options.ExtraToggleDefaultValue;
            return this;
        }
    }
}
