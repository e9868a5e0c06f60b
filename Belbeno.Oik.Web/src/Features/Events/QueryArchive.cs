/*
 * Serves a filtered query over archived events for the current user's infrastructure. Query-string
 * parameters bind to Request under short names, and the validator requires both ends of the time
 * range with the end after the start. Handler builds a TmEventFilter from the time range plus type
 * and importance flags, then appends parsed status and analog addresses and optional status class
 * ids. It sends the filter to OikDataApi's archive call and maps a capped slice of the result.
 */
using MediatR;
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.AspNetCore.Mvc;
using Belbeno.Oik.Web.Infrastructure.Services;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Utils;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Events;

public class QueryArchive
{
    /// <summary>
    /// Limits how many events are mapped into one reply, whatever the archive returns.
    /// </summary>
    private const int EventsLimit = 1000;

    public class Request : IRequest<Response>
    {
        [FromQuery(Name = "start")]
        public DateTime? StartTime { get; init; }
        
        [FromQuery(Name = "end")]
        public DateTime? EndTime { get; init; }

        [FromQuery(Name = "typ")]
        public TmEventTypes Types { get; init; }

        [FromQuery(Name = "imp")]
        public TmEventImportances Importances { get; init; }
        
        [FromQuery(Name = "s")]
        public string Statuses { get; init; }
        
        [FromQuery(Name = "a")]
        public string Analogs { get; init; }
        
        [FromQuery(Name = "cl")]
        public string StatusClassIds { get; init; }
    }

    public class RequestValidator : AbstractValidator<Request>
    {
        public RequestValidator()
        {
            // Handle builds the filter from these nullable times, so a missing start or end is
            // rejected here; equal start and end also fail the GreaterThan rule.
            RuleFor(x => x.StartTime)
                .NotNull();
            
            RuleFor(x => x.EndTime)
                .NotNull()
                .GreaterThan(x => x.StartTime);
        }
    }

    public class Response
    {
        public int Count { get; init; }
        public int TotalCount { get; init; }
        
        [JsonProperty("ev")]
        public List<Dto> Events { get; init; }

        public class Dto : SharedEventDto
        {
            
        }
    }

    public class Handler : IRequestHandler<Request, Response>
    {
        private readonly IUserService _userService;
        private readonly IMapper _mapper;

        public Handler(IUserService userService, IMapper mapper)
        {
            _userService = userService;
            _mapper = mapper;
        }
        
        public async Task<Response> Handle(Request request, CancellationToken cancellationToken)
        {
            var infr = _userService.GetCurrentUserInfrastructure();
            
            var filter = new TmEventFilter(
                request.StartTime, 
                request.EndTime, 
                request.Types,
                request.Importances);

            // Status and analog address strings are parsed by extension methods, and both results
            // go into the same TmAddrList, statuses first.
            filter.TmAddrList.AddRange(request.Statuses.ParseStatusTmAddrAddressList());
            filter.TmAddrList.AddRange(request.Analogs.ParseAnalogTmAddrAddressList());
            
            // Class ids come as a comma-separated list of integers, so "3,7" gives [3, 7]; an
            // entry that is not an integer makes int.Parse throw.
            if (!request.StatusClassIds.IsNullOrEmpty())
                filter.TmStatusClassIdList = request.StatusClassIds.Split(',').Select(int.Parse).ToList();
            
            // The whole result is materialised once so it can be both counted and sliced.
            var events = (await infr.OikDataApi.GetEventsArchive(filter)).ToList();
            
            // Example: 1500 events found gives Count 1000, TotalCount 1500 and the first 1000
            // events in returned order; 40 found gives 40 and 40.
            return new Response
            {
                Count = Math.Min(events.Count, EventsLimit),
                TotalCount = events.Count,
                Events = _mapper.Map<List<Response.Dto>>(events.Take(EventsLimit))
            };
        }
    }
}
