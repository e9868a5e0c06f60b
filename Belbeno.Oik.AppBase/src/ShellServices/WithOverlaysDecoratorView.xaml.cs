/*
 * Code-behind for a user control whose layout is defined in XAML, and the constructor only loads
 * that layout.
 */
using AppBaseNs.Interfaces;
using AppBaseNs.UiBlocks.ExtraWindows;
using Caliburn.Micro;
using System.Windows.Controls;

namespace AppBaseNs.ShellServices
{
  public partial class WithOverlaysDecoratorView : UserControl
  {
    public WithOverlaysDecoratorView()
    {
      InitializeComponent();
    }
  }
}
