/*
 * Code-behind for the tech-parameter dialog view. Each render focuses the Name text box with the
 * caret at its end. Two handlers keep the name-suggestions drop-down button and its menu opening
 * and closing together.
 */
using System.Windows.Controls;
using System.Windows.Media;
using Caliburn.Micro;

namespace Belbeno.Oik.Modules.Map.Documents.MapV2PlacemarkEditor
{
    /// <summary>
    /// Interaction logic for MapV2PlacemarkEditorTechParamView.xaml
    /// </summary>
    public partial class MapV2PlacemarkEditorTechParamView : UserControl
    {
        public MapV2PlacemarkEditorTechParamView()
        {
            InitializeComponent();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            Name.Focus();
            Name.CaretIndex = Name.Text.Length;
        }

        private void NameSuggestionsButton_OnDropDownOpened(object sender, System.Windows.RoutedEventArgs e)
        {
            // The change is posted to the UI thread's queue rather than made inside the event. It
            // therefore takes effect after the current event handling finishes.
            Execute.BeginOnUIThread(() =>
            {
                NameSuggestionsMenu.IsOpen = true;
            });
        }

        private void NameSuggestionsMenu_OnClosed(object sender, System.Windows.RoutedEventArgs e)
        {
            Execute.BeginOnUIThread(() =>
            {
                NameSuggestionsButton.IsOpen = false;
            });
        }
    }
}
