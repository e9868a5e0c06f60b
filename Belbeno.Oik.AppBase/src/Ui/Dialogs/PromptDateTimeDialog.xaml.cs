/*
 * Prompts the user for a date and time. The view control moves keyboard focus to its Value field
 * every time it renders. The view model gets its text, button captions and starting value from
 * SetOptions. SetOptions returns the same instance, so callers can chain it before the dialog is
 * shown.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Dialogs;
using Belbeno.Oik.Utils;
using Tin.Core;

namespace AppBaseNs.Ui.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для PromptDateTimeDialogView.xaml
    /// </summary>
    public partial class PromptDateTimeDialogView : UserControl
    {
        public PromptDateTimeDialogView()
        {
            this.InitializeComponent();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            Value.Focus();
        }
    }

    /// <summary>
    /// With NonShared creation policy, MEF gives each import its own view model, so a value picked
    /// in one prompt never shows up in the next.
    /// </summary>
    [Export(typeof (IPromptDateTimeDialog))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class PromptDateTimeDialogViewModel : DialogBase, IPromptDateTimeDialog
    {
        public override DialogOptions GetDialogOptions()
        {
            return new DialogOptions(DialogHeaderType.NormalHeader) { CloseWhenEnter = true };
        }

        public DateTime Value
        {
            get { return _value; }
            set { this.SetPropertyValue(ref _value, value); }
        }

        private DateTime _value;

        public IPromptDateTimeDialog SetOptions(PromptDateTimeDialogOptions options)
        {
            Content = options.Content;
            OkButtonContent = options.OkButtonContent ?? "ОК";
            CancelButtonContent = options.CancelButtonContent ?? "Отмена";
            // If DefaultValue is null, the current time passed through StripSeconds and
            // StripMilliSeconds is used instead.
            Value = options.DefaultValue?? DateTime.Now.StripSeconds().StripMilliSeconds();
            return this;
        }
    }
}
