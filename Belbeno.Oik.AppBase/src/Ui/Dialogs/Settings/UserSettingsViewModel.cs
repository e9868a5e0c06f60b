/*
 * Settings dialog model for user settings. It loads from and saves to the data context like the
 * app settings dialog, and on save it also pushes the chosen theme to local settings.
 */
using System.ComponentModel.Composition;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using Caliburn.Micro;

namespace AppBaseNs.Ui.Dialogs.Settings
{
    [ViewType(typeof(SettingsView))]
    [Export(typeof(IUserSettingsDialog))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class UserSettingsViewModel : SettingsBaseViewModel, IUserSettingsDialog
    {
        public static void ShowModal()
        {
            // Built with new rather than through the MEF export, then shown modally by the
            // IGlobalModalService taken from IoC.
            var model = new UserSettingsViewModel();
            IoC.Get<IGlobalModalService>().ShowModal(model);
        }

        public UserSettings Settings { get; private set; }

        protected override object GetSettingsObject()
        {
            return Settings;
        }

        public UserSettingsViewModel()
        {
        }

        protected override void LoadActualSettingsCore()
        {
            UserSettingsDto result = Infrastructure.DataContext.GetUserSettings();

            if (result == null)
                return;

            Settings = result.MapToEntity();
        }

        protected override bool ValidateOkCore()
        {
            if (Settings == null)
                return false;

            Infrastructure.DataContext.AssignUserSettings(Settings.MapToDto());

            // Runs after the DTO is stored and passes only ThemeId to the local settings update.
            Infrastructure.UpdateLocalSettings(Settings.ThemeId);

            return true;
        }
    }
}
