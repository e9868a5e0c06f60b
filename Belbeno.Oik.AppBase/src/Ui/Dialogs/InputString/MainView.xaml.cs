/*
 * When the input-string view first loads, its text box gets keyboard focus with all its content
 * selected, so typing replaces the prefilled value.
 */
using System.Windows.Controls;

namespace AppBaseNs.Ui.Dialogs.InputString
{
    /// <summary>
    /// Логика взаимодействия для MainView.xaml
    /// </summary>
    public partial class MainView
    {
        public MainView()
        {
            this.InitializeComponent();

            Loaded += MainView_Loaded;
        }

        private void MainView_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            var textBox = this.TextBox;
            textBox.Focus();
            textBox.SelectAll();
        }
    }
}
