/*
 * Prompts for multiple text values, with all field state inherited from
 * PromptStringsBaseDialogViewModel. On each render the view focuses FirstValue and sets the caret
 * after its content. The view model contributes only its dialog options.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AppBaseNs.Interfaces;

namespace AppBaseNs.Ui.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для PromptStrings4DialogView.xaml
    /// </summary>
    public partial class PromptStrings4DialogView : UserControl
    {
        public PromptStrings4DialogView()
        {
            this.InitializeComponent();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            FirstValue.Focus();
            // The caret index is set to the text length, so it lands after the last character of
            // FirstValue.
            FirstValue.CaretIndex = FirstValue.Text.Length;
        }
    }

    /// <summary>
    /// Each import of IPromptStrings4Dialog receives its own instance because of the NonShared
    /// creation policy.
    /// </summary>
    [Export(typeof(IPromptStrings4Dialog))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class PromptStrings4DialogViewModel : PromptStringsBaseDialogViewModel, IPromptStrings4Dialog
    {
        public override DialogOptions GetDialogOptions()
        {
            return new DialogOptions(DialogHeaderType.NormalHeader) { CloseWhenEnter = true };
        }
    }
}
