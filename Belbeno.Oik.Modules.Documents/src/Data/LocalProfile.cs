/*
 * AutoMapper profile mapping DocumentDto to Doc and back, filling the DTO's Tags with the names of
 * the document's tags.
 */
using System.Linq;
using AppBaseNs.DataServices;
using AutoMapper;

namespace Belbeno.Oik.Modules.Documents.Data;

public class LocalProfile : Profile
{
    public LocalProfile()
    {
        CreateMap<DocumentDto, Doc>();
        CreateMap<Doc, DocumentDto>()
            .ForMember(x => x.Tags, opt =>
                opt.MapFrom(x => x.Tags.Select(tag => tag.Name)));
    }
}
