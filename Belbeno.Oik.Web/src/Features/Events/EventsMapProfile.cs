/*
 * Registers AutoMapper maps that turn event-log positions and TM events into the DTOs returned by
 * the event queries, leaving Id unset on both event maps.
 */
using AutoMapper;
using Belbeno.Oik.Tm.Interfaces;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Events;

public class EventsMapProfile : Profile
{
    public EventsMapProfile()
    {
        CreateMap<TmEventElix, QueryElix.Response.Dto>();
        CreateMap<TmEvent, QueryLatest.Response.Dto>().ForMember(d => d.Id, o => o.Ignore());
        CreateMap<TmEvent, QueryArchive.Response.Dto>().ForMember(d => d.Id, o => o.Ignore());
    }
}
