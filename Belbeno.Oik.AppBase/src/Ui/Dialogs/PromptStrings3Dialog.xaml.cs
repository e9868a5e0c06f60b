/*
 * Prompts for a set of text values through the shared PromptStringsBaseDialogViewModel. On each
 * render the view focuses FirstValue and moves the caret to the end of its text. The view model
 * adds nothing except the dialog options.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AppBaseNs.Interfaces;

namespace AppBaseNs.Ui.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для PromptStrings3DialogView.xaml
    /// </summary>
    public partial class PromptStrings3DialogView : UserControl
    {
        public PromptStrings3DialogView()
        {
            this.InitializeComponent();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            FirstValue.Focus();
            // Placing the caret at Text.Length means typing continues the existing first value.
            FirstValue.CaretIndex = FirstValue.Text.Length;
        }
    }

    /// <summary>
    /// With NonShared policy, each import of IPromptStrings3Dialog creates a fresh view model.
    /// </summary>
    [Export(typeof(IPromptStrings3Dialog))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class PromptStrings3DialogViewModel : PromptStringsBaseDialogViewModel, IPromptStrings3Dialog
    {
        public override DialogOptions GetDialogOptions()
        {
            return new DialogOptions(DialogHeaderType.NormalHeader) { CloseWhenEnter = true };
        }
    }
}
