/*
 * Registers an AutoMapper map from TmTagListDto to TmTagList; destination members without a
 * same-named source member stay unset.
 */
using AutoMapper;

using AppBaseNs.DataServices;
using Belbeno.Oik.Modules.GeneralWidgets.Widgets.OpenDocument.OpenTmTagList;


namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.OpenDocument.OpenTmTagList {
    public class TmTagListMapProfile : Profile {
        public TmTagListMapProfile() {
            CreateMap<TmTagListDto, TmTagList>();
        }
    }
}
