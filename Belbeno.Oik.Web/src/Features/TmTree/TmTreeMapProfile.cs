/*
 * Registers AutoMapper maps from the Tm interface types to the feature response DTOs, relying on
 * AutoMapper's matching of properties with the same names.
 */
using AutoMapper;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Web.Features.TmTree
{
    public class TmTreeMapProfile : Profile
    {
        public TmTreeMapProfile()
        {
            CreateMap<TmChannel, QueryChannels.Response.Dto>();
            CreateMap<TmRtu, QueryRtus.Response.Dto>();
            CreateMap<TmStatus, QueryStatuses.Response.Dto>();
            CreateMap<TmAnalog, QueryAnalogs.Response.Dto>();
            CreateMap<TmAccum, QueryAccums.Response.Dto>();
            // TmRtu gets a second target here, the RtuDto nested in QueryChannelsAndRtus.Response.
            CreateMap<TmRtu, QueryChannelsAndRtus.Response.RtuDto>();
        }
    }
}
