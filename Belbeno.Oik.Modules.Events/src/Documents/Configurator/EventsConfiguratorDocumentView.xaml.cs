/*
 * Code-behind for a control whose save button, when clicked, briefly becomes focusable and takes
 * keyboard focus away from the grid that held it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Belbeno.Oik.Modules.Events.Documents.Configurator
{
    public partial class EventsConfiguratorDocumentView : UserControl
    {
        public EventsConfiguratorDocumentView()
        {
            InitializeComponent();
        }

        private void SaveChangesButton_OnClick(object? sender, RoutedEventArgs? e)
        {
            // Focus to new button pressed without releasing focus from GridView
            SaveChangesButton.Focusable = true;
            try
            {
                Keyboard.Focus(SaveChangesButton);
            }
            finally
            {
                // Reset in finally so the button is non-focusable again after each click, even if
                // focusing throws.
                SaveChangesButton.Focusable = false;
            }
        }
    }
}
