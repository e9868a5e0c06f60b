using AutoMapper;

using Belbeno.Oik.AppBase.DataServices;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.OpenDocument.OpenBookmark {
    public class BookmarkItemMapProfile : Profile {
        public BookmarkItemMapProfile() {
            // Copies only same-named members from PageDto into BookmarkItem.
            CreateMap<PageDto, BookmarkItem>();
        }
    }
}
