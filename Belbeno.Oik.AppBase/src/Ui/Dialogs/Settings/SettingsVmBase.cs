/*
 * Shared base for settings dialogs: OnInitialize loads the subclass's settings through
 * LoadActualSettingsCore and clears the modified flag, and a successful ValidateOkCore clears it
 * again after saving. Every subclass is shown with SettingsView, which receives the model once it
 * has loaded.
 */
using System.Windows.Input;
using AppBaseNs.Interfaces;
using Tin.Core.Commands;

namespace AppBaseNs.Ui.Dialogs.Settings;

/// <summary> Окно настроек приложения./пользователя. </summary>
public abstract class SettingsVmBase : DialogBase, ISettingsDialogBase
{
    private ISettingsDialogView _view;
    protected abstract object GetSettingsObject();
    protected abstract void LoadActualSettingsCore();
    protected abstract bool ValidateOkCore();
    object ISettingsDialogBase.Settings => GetSettingsObject();
    public ICommand SaveAndExitCommand { get; }


    protected SettingsVmBase()
    {
        // Ignores the command parameter and calls DoOk.
        SaveAndExitCommand = new RelayCommand(p =>
        {
            DoOk();
        });
    }


    #region Реализация базовых методов

    protected override void OnBaseCreated()
    {
        base.OnBaseCreated();
        // Replaces the view type so every subclass uses SettingsView.
        OverrideViewType(typeof(SettingsView));
    }

    protected override void OnIsModifiedChanged()
    {
        NotifyOfPropertyChange(nameof(OnIsModifiedChanged));
        CommandManager.InvalidateRequerySuggested(); // для кнопки «Сохранить»
    }

    protected override void OnViewLoaded(object view)
    {
        base.OnViewLoaded(view);

        // A view that does not implement ISettingsDialogView leaves _view null, and GetView then
        // falls back to the base lookup.
        _view = view as ISettingsDialogView;
        _view?.OnModelLoaded(this);
    }

    public override object GetView(object context = null)
    {
        return _view ?? base.GetView(context);
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();
        LoadActualSettings();

        RefreshView(); // нужно обновление явно в OnInitialize
    }

    private void LoadActualSettings()
    {
        LoadActualSettingsCore();
        // Freshly loaded values count as unmodified.
        SetIsModifiedProtected(false);
    }

    protected override bool ValidateOk()
    {
        if (!ValidateOkCore())
            return false;

        SetIsModifiedProtected(false);
        return true;
    }

    #endregion
}
