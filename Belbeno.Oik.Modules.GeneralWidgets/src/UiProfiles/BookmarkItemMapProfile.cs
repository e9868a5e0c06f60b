/*
 * Registers an AutoMapper map from UiProfileDto to UiProfileItem; its namespace keeps it apart
 * from the same-named bookmark profile.
 */
using AutoMapper;

using AppBaseNs.DataServices;
using Belbeno.Oik.Modules.GeneralWidgets.Widgets.UiProfiles;


namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.UiProfiles {
    public class BookmarkItemMapProfile : Profile {
        public BookmarkItemMapProfile() {
            CreateMap<UiProfileDto, UiProfileItem>();
        }
    }
}
