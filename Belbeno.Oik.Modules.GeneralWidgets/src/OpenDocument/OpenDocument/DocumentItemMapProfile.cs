/*
 * Registers an AutoMapper map turning DocumentDto objects into DocumentItem objects, matching
 * members by name.
 */
using AutoMapper;

using AppBaseNs.DataServices;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.OpenDocument.OpenDocument {
    public class DocumentItemMapProfile : Profile {
        public DocumentItemMapProfile() {
            CreateMap<DocumentDto, DocumentItem>();
        }
    }
}
