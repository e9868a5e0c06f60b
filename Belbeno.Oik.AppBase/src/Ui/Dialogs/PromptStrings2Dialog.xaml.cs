/*
 * Prompts for several text values, with field handling inherited from
 * PromptStringsBaseDialogViewModel. On each render the view focuses FirstValue and puts the caret
 * after its text. The view model here only supplies the dialog options.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AppBaseNs.Interfaces;

namespace AppBaseNs.Ui.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для PromptStrings2DialogView.xaml
    /// </summary>
    public partial class PromptStrings2DialogView : UserControl
    {
        public PromptStrings2DialogView()
        {
            this.InitializeComponent();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            FirstValue.Focus();
            // The caret index equals the text length, so the caret sits after the last character
            // of the first field.
            FirstValue.CaretIndex = FirstValue.Text.Length;
        }
    }

    /// <summary>
    /// Exported NonShared, so each import of IPromptStrings2Dialog gets a new view model.
    /// </summary>
    [Export(typeof(IPromptStrings2Dialog))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class PromptStrings2DialogViewModel : PromptStringsBaseDialogViewModel, IPromptStrings2Dialog
    {

        public override DialogOptions GetDialogOptions()
        {
            return new DialogOptions(DialogHeaderType.NormalHeader) { CloseWhenEnter = true };
        }
    }
}
