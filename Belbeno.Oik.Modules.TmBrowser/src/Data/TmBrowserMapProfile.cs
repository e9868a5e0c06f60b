/*
 * AutoMapper profile that maps TmTagListDto objects onto TmTagList models using default member
 * matching.
 */
using AppBaseNs.DataServices;
using AutoMapper;

namespace Belbeno.Oik.Modules.TmBrowser.Data;

public class TmBrowserMapProfile : Profile
{
    public TmBrowserMapProfile()
    {
        CreateMap<TmTagListDto, TmTagList>();
    }
}
