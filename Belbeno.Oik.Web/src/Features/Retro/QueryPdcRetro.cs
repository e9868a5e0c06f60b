/*
 * Fetches the stored analog values for one tag over a window aligned to local midnight. The
 * validator bounds the tag text and the step. The handler turns the chosen interval into start and
 * end times, queries the current user's data API and maps the result into AnalogRetroDto items.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;

namespace Belbeno.Oik.Web.Features.Retro
{
    public class QueryPdcRetro
    {
        public class Request : IRequest<Response>
        {
            /// <summary>
            /// Text form of the analog tag. The handler parses it with TmTagsParser.ParseTmAnalog,
            /// and the validator rejects null or empty values.
            /// </summary>
            public string Analog { get; init; }

            public int Step { get; init; }

            public Interval TimeInterval { get; init; }

            /// <summary>
            /// TwoDays is the first member, so a request that omits TimeInterval gets the two-day
            /// window.
            /// </summary>
            public enum Interval
            {
                TwoDays,
                Today,
                Tomorrow
            }
        }

        public class RequestValidator : AbstractValidator<Request>
        {

            public RequestValidator()
            {
                RuleFor(q => q.Analog)
                    .NotNull()
                    .NotEmpty();

                // Accepts 0 through 2,419,200 inclusive, and the handler passes the value
                // unchanged into the retro filter.
                RuleFor(q => q.Step)
                    .InclusiveBetween(0, 604800 * 4);
            }
        }

        public class Response
        {
            public List<AnalogRetroDto>  Retro { get; init; }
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
                var infrastructure = _userService.GetCurrentUserInfrastructure();

                DateTime start;
                DateTime end;

                // Each window runs from a local midnight to one tick before a later midnight, so
                // it ends at 23:59:59.9999999 on its last day.
                switch (request.TimeInterval)
                {
                    case Request.Interval.Today:
                        start = DateTime.Today;
                        end = start.Date.AddDays(1).AddTicks(-1);
                        break;
                    case Request.Interval.Tomorrow:
                        start = DateTime.Today.AddDays(1);
                        end = start.Date.AddDays(1).AddTicks(-1);
                        break;
                    // Covers TwoDays and any enum value not named above: from today's midnight
                    // through the last tick of tomorrow.
                    default:
                        start = DateTime.Today;
                        end = start.Date.AddDays(2).AddTicks(-1);
                        break;
                }

                var retro = await infrastructure.OikDataApi.GetAnalogRetro(
                    tag: TmTagsParser.ParseTmAnalog(request.Analog),
                    filter: new TmAnalogRetroFilter(start, end, request.Step),
                    needValues: 0);

                return new Response
                {
                    Retro = _mapper.Map<List<AnalogRetroDto>>(retro)
                };
            }
        }
    }
}
