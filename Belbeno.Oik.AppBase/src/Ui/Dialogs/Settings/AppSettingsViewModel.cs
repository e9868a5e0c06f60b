/*
 * Settings dialog model for application-wide settings. On initialization it reads the app settings
 * DTO from the data context and maps it to an AppSettings entity, which GetSettingsObject exposes.
 * On OK it maps the entity back to a DTO and writes it to the data context.
 */
using System.ComponentModel.Composition;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using Caliburn.Micro;

namespace AppBaseNs.Ui.Dialogs.Settings
{
    [ViewType(typeof(SettingsView))]
    [Export(typeof(IAppSettingsDialog))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AppSettingsViewModel : SettingsBaseViewModel, IAppSettingsDialog
    {
        public AppSettings Settings { get; private set; }

        protected override object GetSettingsObject()
        {
            return Settings;
        }

        public AppSettingsViewModel()
        {

        }

        protected override void LoadActualSettingsCore()
        {
            AppSettingsDto result = Infrastructure.DataContext.GetAppSettings();

            // A null DTO leaves Settings null, so ValidateOkCore later refuses OK.
            if (result == null)
                return;

            Settings = result.MapToEntity();
        }

        protected override bool ValidateOkCore()
        {
            if (Settings == null)
                return false;

            Infrastructure.DataContext.AssignAppSettings(Settings.MapToDto());

            return true;
        }
    }
}
