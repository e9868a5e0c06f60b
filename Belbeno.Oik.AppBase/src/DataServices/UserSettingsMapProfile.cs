/*
 * Registers AutoMapper maps in both directions between the presentation UserSettings and
 * UserSettingsDto, with members copied by matching names.
 */
using AutoMapper;

namespace AppBaseNs.DataServices
{
    /// <summary>
    /// Профиль отображения пользовательских настроек
    /// </summary>
    public class UserSettingsMapProfile : Profile
    {
        public UserSettingsMapProfile()
        {
            CreateMap<AppBaseNs.DataPresentation.UserSettings, UserSettingsDto>();
            CreateMap<UserSettingsDto, AppBaseNs.DataPresentation.UserSettings>();
        }
    }
}
