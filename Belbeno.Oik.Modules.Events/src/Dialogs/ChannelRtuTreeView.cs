/*
 * Empty WPF user control whose constructor adds no content or behavior.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Events.Dialogs;

public class ChannelRtuTreeView : UserControl
{
    public ChannelRtuTreeView()
    {
    }
}
