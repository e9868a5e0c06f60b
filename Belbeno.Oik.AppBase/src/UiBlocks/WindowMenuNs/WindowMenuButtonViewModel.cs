/*
 * Button model for the window menu that mirrors the menu's RequiredMenuButtonState into glyph,
 * tooltip, enabled and visible values. It recomputes them on each MenuButtonStateChanged and
 * toggles the menu when its command runs. The view locator maps it to WindowMenuButtonView with no
 * extra context.
 */
using System;
using System.Windows.Input;
using AppBaseNs.Interfaces;
using Tin.Core;
using Tin.Core.Commands;

namespace AppBaseNs.UiBlocks.WindowMenuNs;

internal class WindowMenuButtonViewModel : ModelBase, IViewLocatorAssistant
{
    private readonly WindowMenuViewModel _menuModel;
    private readonly RelayCommand _command;

    //
    // Свойства для использования в XAML и связанные члены
    //

    public ICommand Command => _command;
    public bool Visible { get; private set; }
    public bool IsEnabled { get; private set; }
    public char Glyph { get; private set; }
    public string ToolTipContent { get; private set; }

    //
    // Конструкторы и методы
    //

    public WindowMenuButtonViewModel(WindowMenuViewModel menuModel)
    {
        _menuModel = menuModel;
        _command = new RelayCommand(Execute);
        // Computed once before subscribing so the button has a state before the first change
        // event.
        RefreshView();
        _menuModel.MenuButtonStateChanged += _menuModel_RequiredMenuButtonStateChanged;
    }

    private void _menuModel_RequiredMenuButtonStateChanged(object sender, EventArgs e)
    {
        RefreshView();
    }

    private void RefreshView()
    {
        switch (_menuModel.RequiredMenuButtonState)
        {
            case OpenButtonState.Open:
                Glyph = '\uE031';
                ToolTipContent = "Меню страницы";
                IsEnabled = true;
                Visible = true;
                break;
            case OpenButtonState.Close:
                Glyph = '\uE11B';
                ToolTipContent = "Закрыть меню страницы";
                IsEnabled = true;
                Visible = true;
                break;
            // Any other state hides and disables the button; the glyph and tooltip keep their
            // previous values.
            default:
                IsEnabled = false;
                Visible = false;
                break;
        }
        // The properties are plain auto-properties that raise nothing themselves, so this call
        // after the switch is what reports the new values.
        this.Refresh();
    }

    private void Execute(object parameter)
    {
        _menuModel.ToggleMenu();
    }

    bool IViewLocatorAssistant.Enabled => true;
    Type IViewLocatorAssistant.ViewType => typeof(WindowMenuButtonView);
    object IViewLocatorAssistant.ViewContext => null;
}
