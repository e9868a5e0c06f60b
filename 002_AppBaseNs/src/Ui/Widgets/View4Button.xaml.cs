using System.Windows.Controls;

namespace AppBaseNs.Ui.Widgets;

/// <summary>
/// Empty marker types named by ButtonBase's ViewType attributes.
/// </summary>
public class View4Button : UserControl
{
}

public class View4MenuButton : UserControl
{
}

public class View4MenuItem : UserControl
{
}

public class View4ShellButton : UserControl
{
}
