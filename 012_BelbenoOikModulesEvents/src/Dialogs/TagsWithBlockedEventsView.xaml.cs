namespace Belbeno.Oik.Modules.Events.Dialogs;

using System.Windows;
using System.Windows.Controls;
using Domain;

public partial class TagsWithBlockedEventsView : UserControl
{
}
