using AppBaseNs.InfrastructureNs;

namespace AppBaseNs.DataServices
{
    /// <summary>
    /// The client's cache of what it reads from the database once per login: the user's and the
    /// application's settings, and the presentation (name and glyph) of the widget groups.
    /// Assigning settings stores them in the database too.
    /// </summary>
    public partial class DataContext
    {
        private readonly Infrastructure _infr;
        private readonly Dictionary<uint, PresentationItem> _presentationItems = new();
        private UserSettingsDto _userSettings;
        private AppSettingsDto _appSettings;

        public DataContext(Infrastructure infr)
        {
            _infr = infr;
        }

        public IReadOnlyDictionary<uint, PresentationItem> PresentationItems => _presentationItems;

        /// <summary>Reads the settings of the logged-in user and of the application.</summary>
        public Task LoadData() => Task.Run(() =>
        {
            _infr.DbService.DbReadUserSettings(out var userSettings);
            _infr.DbService.DbReadAppSettings(out var appSettings);
            _userSettings = userSettings;
            _appSettings = appSettings;
        });

        public UserSettingsDto GetUserSettings() => _userSettings ??= new UserSettingsDto();

        public AppSettingsDto GetAppSettings() => _appSettings ??= new AppSettingsDto();

        public void AssignUserSettings(UserSettingsDto dto)
        {
            _userSettings = dto;
            _infr.DbService.DbUpdateUserSettings(dto);
        }

        public void AssignAppSettings(AppSettingsDto dto)
        {
            _appSettings = dto;
            _infr.DbService.DbUpdateAppSettings(dto);
        }

        /// <summary>Sets the name and glyph a widget group shows (no glyph: default).</summary>
        public void ReplacePresentationItem(uint id, string displayName, char glyph = default)
        {
            _presentationItems[id] = new PresentationItem { DisplayName = displayName, Glyph = glyph };
        }
    }
}
