/*
 * Returns the most recent events. The handler first reads the current log position, then requests
 * events from an earlier position and keeps only the event list from the returned tuple. Quantity
 * defaults to 10 when omitted, and the validator limits it to between 1 and 9999.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Belbeno.Oik.Tm.Interfaces;
using MediatR;
using Newtonsoft.Json;
using Belbeno.Oik.Web.Infrastructure.Services;
using AutoMapper;
using FluentValidation;

namespace Belbeno.Oik.Web.Features.Events;

/// <summary>
/// Latest events, obtained by stepping the current index (the elix's R) back by Quantity and reading
/// forward from there.
/// </summary>
public class QueryLatest
{
    public class Request : IRequest<Response>
    {
        public int? Quantity { get; init; } = 10;
    }

    public class RequestValidator : AbstractValidator<Request>
    {
        public RequestValidator()
        {
            RuleFor(x => x.Quantity)
                .InclusiveBetween(1, 9999);
        }
    }

    public class Response
    {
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

            var elix = await infr
                .OikDataApi
                .GetCurrentEventsElix();
            
            // Math.Min stops the unsigned index from wrapping below zero: with R = 500 and
            // Quantity 10 the read starts at 490, with R = 5 it starts at 0. M is passed through
            // unchanged, and Item1 of the result holds the events.
            var events = (await infr
                .OikDataApi
                .GetCurrentEvents(new TmEventElix(elix.R - Math.Min(elix.R, (ulong)request.Quantity.Value), elix.M)))
                .Item1;

            // Unlike the archive query, no count or cap is applied; whatever the call returns is
            // mapped.
            return new Response
            {
                Events = _mapper.Map<List<Response.Dto>>(events),
            };
        }
    }
}
