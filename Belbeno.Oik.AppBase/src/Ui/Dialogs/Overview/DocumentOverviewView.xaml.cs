/*
 * A double-click on the top element while Ctrl or Shift is held toggles whether the hosted
 * document content takes mouse input.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace AppBaseNs.Ui.Dialogs.Overview
{
	/// <summary>
	/// Логика взаимодействия для DocumentOverviewView.xaml
	/// </summary>
	public partial class DocumentOverviewView : UserControl
	{
		public DocumentOverviewView()
		{
			InitializeComponent();
		}

        private void TopElement_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var doc = DataContext as DocumentOverview;
            if (doc == null) return;
            // Plain double-clicks fall through unhandled. A handled one stops the event from
            // routing further.
            if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Control)
                && !Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)) return;

            doc.IsHitTestVisible = !doc.IsHitTestVisible;
            e.Handled = true;
        }
    }
}
