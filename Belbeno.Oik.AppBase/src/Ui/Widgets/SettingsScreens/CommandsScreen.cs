/*
 * Settings screen that shows, in CommandsView, the fixed command items given at construction;
 * wiring a widget only refreshes the bindings.
 */
using System.Collections.Generic;
using AppBaseNs.Interfaces;
using AppBaseNs.UiBlocks.ContextMenuNs;

namespace AppBaseNs.Ui.Widgets.SettingsScreens;

public class CommandsScreen : ScreenBase
{
    public IEnumerable<CommandItem> Commands { get; }
    
    public CommandsScreen(IEnumerable<CommandItem> commands)
    {
        Commands = commands;
        OverrideViewType(typeof(CommandsView));
    }
    
    protected override void WireTargetWidget(IWidget widget)
    {
        Refresh();
    }
}
