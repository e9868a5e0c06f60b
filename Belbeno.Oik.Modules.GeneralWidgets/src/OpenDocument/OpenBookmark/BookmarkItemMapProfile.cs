/*
 * Registers an AutoMapper map turning PageDto objects into BookmarkItem objects, matching members
 * by name.
 */
using AutoMapper;

using AppBaseNs.DataServices;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.OpenDocument.OpenBookmark {
    public class BookmarkItemMapProfile : Profile {
        public BookmarkItemMapProfile() {
            CreateMap<PageDto, BookmarkItem>();
        }
    }
}
