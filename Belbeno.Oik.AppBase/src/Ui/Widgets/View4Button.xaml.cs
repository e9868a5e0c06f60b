using System.Windows.Controls;

namespace AppBaseNs.Ui.Widgets;

/// <summary>
/// The views named by ButtonBase's ViewType attributes; the button widget is the command.
/// </summary>
public partial class View4Button : UserControl
{
    public View4Button()
    {
        InitializeComponent();
    }
}

public partial class View4MenuButton : UserControl
{
    public View4MenuButton()
    {
        InitializeComponent();
    }
}

public partial class View4MenuItem : UserControl
{
    public View4MenuItem()
    {
        InitializeComponent();
    }
}

public partial class View4ShellButton : UserControl
{
    public View4ShellButton()
    {
        InitializeComponent();
    }
}
