/*
 * User settings dialog built on SettingsVmBase: it loads UserSettingsDto from the data context and
 * maps it to UserSettings, and on confirm maps it back, stores it and applies the chosen theme
 * locally.
 */
using System.ComponentModel.Composition;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AutoMapper;
using Caliburn.Micro;

namespace AppBaseNs.Ui.Dialogs.Settings;

[Export(typeof(IUserSettingsDialog)), PartCreationPolicy(CreationPolicy.NonShared)]
public class UserSettingsVm : SettingsVmBase, IUserSettingsDialog
{
    public static void ShowModal()
    {
        // Created with new rather than through the export, then shown as a modal by the global
        // modal service.
        var viewModel = new UserSettingsVm();
        IoC.Get<IGlobalModalService>().ShowModal(viewModel);
    }


    /// <summary> Текущие настройки. </summary>
    public UserSettings Settings { get; private set; }

    protected override object GetSettingsObject()
    {
        return Settings;
    }

    public UserSettingsVm()
    {
    }

    #region Реализация интерфейсов DialogBase

    protected override void LoadActualSettingsCore()
    {
        // Any other result, null included, leaves Settings as it was; ValidateOkCore then refuses
        // confirmation while it is null.
        if (Infrastructure.DataContext.GetUserSettings() is not UserSettingsDto dto)
            return;

        var settings = Infrastructure.Mapper.Map<UserSettingsDto, UserSettings>(dto);
        Settings = settings;
    }

    protected override bool ValidateOkCore()
    {
        if (Settings is null)
            return false;

        var dto = Infrastructure.Mapper.Map<UserSettings, UserSettingsDto>(Settings);
        Infrastructure.DataContext.AssignUserSettings(dto);
        Infrastructure.UpdateLocalSettings(Settings.ThemeId); // Setup local defaults

        return true;
    }

    #endregion
}
