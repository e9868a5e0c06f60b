/*
 * Code-behind whose only work is loading the view's XAML-defined layout in its constructor.
 */
namespace Belbeno.Oik.Modules.Events.Dialogs;

using System.Windows;
using System.Windows.Controls;

public partial class TagsWithBlockedEventsView : UserControl
{
    public TagsWithBlockedEventsView()
    {
        InitializeComponent();
    }
}
