/*
 * Application-wide settings dialog: on load it maps the stored AppSettingsDto into an editable
 * AppSettings object, and on confirm it maps the object back and hands it to the data context.
 * SettingsVmBase decides when loading and saving run.
 */
using System.ComponentModel.Composition;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.DataPresentation;
using AutoMapper;

namespace AppBaseNs.Ui.Dialogs.Settings;

[Export(typeof(IAppSettingsDialog)), PartCreationPolicy(CreationPolicy.NonShared)]
public class AppSettingsVm : SettingsVmBase, IAppSettingsDialog
{
    /// <summary> Текущие настройки. </summary>
    public AppBaseNs.DataPresentation.AppSettings Settings { get; private set; }


    protected override object GetSettingsObject()
    {
        return Settings;
    }

    public AppSettingsVm()
    {
    }

    #region Реализация интерфейсов DialogBase

    protected override void LoadActualSettingsCore()
    {
        // Any result that is not an AppSettingsDto, null included, leaves Settings unchanged, so
        // it stays null on a first load.
        if (Infrastructure.DataContext.GetAppSettings() is not AppSettingsDto dto)
            return;

        var settings = Infrastructure.Mapper.Map<AppSettingsDto, AppBaseNs.DataPresentation.AppSettings>(dto);
        Settings = settings;
    }

    protected override bool ValidateOkCore()
    {
        // A null here means loading found no settings, so confirming is refused.
        if (Settings is null)
            return false;

        var dto = Infrastructure.Mapper.Map<AppBaseNs.DataPresentation.AppSettings, AppSettingsDto>(Settings);
        Infrastructure.DataContext.AssignAppSettings(dto);

        return true;
    }

    #endregion
}
