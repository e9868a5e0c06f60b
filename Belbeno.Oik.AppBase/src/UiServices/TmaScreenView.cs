/*
 * Code-behind for the address editor. It supplies dialog hooks that commit the text box binding
 * and report validation errors, places focus and the caret, and offers a drop-down of recent tags
 * taken from the application clipboard. Opening the button's drop-down opens the context menu, and
 * closing the menu closes the button, each queued on the UI thread. The menu is refilled on every
 * opening, and picking an item writes that tag's address into the model and closes both popups.
 * OnModelLoaded must run before the menu opens, because the handlers use the stored model.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using AppBaseNs.Interfaces;
using Caliburn.Micro;
using Belbeno.Oik.Tm.Interfaces;
using Tin.Core.Commands;


// ReSharper disable once CheckNamespace
namespace AppBaseNs.UiServices;

public partial class TmaScreenView : IDialogSupport, IFocusSupport
{
    private TmaScreen _viewModel;

    private ICommand _applyTmTagCommand;



    public TmaScreenView()
    {
        InitializeComponent();
    }


    internal void OnModelLoaded(TmaScreen viewModel)
    {
        _viewModel = viewModel;
    }


    #region IDialogSupport

    public bool IsNoExitByOk => false;

    public void OnOkBegin()
    {
        // The source is updated before HasErrors is checked, so typed text that the binding has
        // not yet pushed is written and validated.
        TextBox.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
    }

    public bool HasErrors()
    {
        return Validation.GetHasError(TextBox);
    }
    public bool ShowException(Exception exception)
    {
        return false;
    }

    public bool SetFocus(TextBoxState newState)
    {
        // The focus result is returned whatever the selection state. Undefined states leave the
        // caret where it is.
        var result = TextBox.Focus();

        switch (newState)
        {
            case TextBoxState.SelectAll:
                TextBox.SelectAll();
                break;
            case TextBoxState.CaretToEnd:
                TextBox.CaretIndex = TextBox.Text.Length;
                break;
            case TextBoxState.CaretToBegin:
                TextBox.CaretIndex = 0;
                break;
        }

        return result;
    }
    #endregion


    #region IFocusSupport

    bool IFocusSupport.TryInitializeFocus()
    {
        return SetFocus(TextBoxState.SelectAll);
    }
    #endregion IFocusSupport


    private void ChoicesButton_OnDropDownOpened(object sender, RoutedEventArgs e)
    {
        Execute.BeginOnUIThread(() =>
        {
            ChoicesMenu.IsOpen = true;
        });
    }

    private void ChoicesMenu_OnClosed(object sender, RoutedEventArgs e)
    {
        Execute.BeginOnUIThread(() =>
        {
            ChoicesButton.IsOpen = false;
        });
    }

    private void ChoicesMenu_OnOpening(object sender, Telerik.Windows.RadRoutedEventArgs e)
    {
        // The event starts out handled, which cancels opening, and is released only once there are
        // items. With no tag history the menu stays shut.
        e.Handled = true;

        if (!(sender is Telerik.Windows.Controls.RadContextMenu menu))
        {
            return;
        }

        // The command is created once and shared by every menu item.
        if (_applyTmTagCommand == null)
        {
            _applyTmTagCommand = RelayCommand.Create<CommandPresenter>(item =>
            {
                var tmaStruct = TmaStruct.FromTmAddr(item.TmTag.TmAddr);
                _viewModel.Tma.SetData(tmaStruct, true);
                ClosePopups();
            });
        }

        var clipboard  = IoC.Get<IAppClipboard>();
        var tags = clipboard.GetTagHistory(_viewModel.Tma.RestrictToTmaType);

        if (tags == null || tags.Count == 0)
        {
            return;
        }

        // Each item pairs one history tag with the shared command, which receives that item as its
        // parameter.
        var items = tags.Select(tag => new CommandPresenter(tag){Command = _applyTmTagCommand}).ToArray();

        menu.ItemsSource = items;

        e.Handled = false;    // иначе меню не открывается
    }

    private void ClosePopups()
    {
        ChoicesButton.IsOpen = false;
        ChoicesMenu.IsOpen   = false;
    }
}
