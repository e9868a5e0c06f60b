/*
 * Fetches the impulse archive values of one analog from the current user's data API, sampled every
 * Step seconds between the start and end times. The result is mapped into QueryInstant's response
 * shape, so the client reads slices the same way it reads instant values. The validator runs
 * before the handler, and the handler depends on the checks it makes.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Infrastructure.Services;
using AutoMapper;
using FluentValidation;
using MediatR;

namespace Belbeno.Oik.Web.Features.ImpulseArchive;

/// <summary>
/// The values one analog had at every Step seconds of a time range (the value in force at each
/// moment), answered as instant readings are.
/// </summary>
public class QuerySlices
{
    public class Request : IRequest<QueryInstant.Response>
    {
        public string Analog { get; init; }

        public DateTime? StartTime { get; init; }

        public DateTime? EndTime { get; init; }

        /// <summary>Seconds between slices, at least one and at most 28 days.</summary>
        public int Step { get; init; }
    }

    public class RequestValidator : AbstractValidator<Request>
    {
        public RequestValidator()
        {
            RuleFor(x => x.Analog).NotNull().NotEmpty();
            RuleFor(x => x.StartTime).NotNull();
            // EndTime must be strictly later than StartTime, so a request with equal times is
            // rejected.
            RuleFor(x => x.EndTime).NotNull().GreaterThan(x => x.StartTime);
            // The upper bound is 60·60·24·28 = 2,419,200 seconds (28 days), and a step of zero or
            // below fails.
            RuleFor(x => x.Step).InclusiveBetween(1, 60 * 60 * 24 * 28);
        }
    }

    public class Handler : IRequestHandler<Request, QueryInstant.Response>
    {
        private readonly IUserService _userService;
        private readonly IMapper _mapper;

        public Handler(IUserService userService, IMapper mapper)
        {
            _userService = userService;
            _mapper = mapper;
        }

        public async Task<QueryInstant.Response> Handle(Request request, CancellationToken cancellationToken)
        {
            // The .Value reads rely on the validator having already rejected null start and end
            // times.
            var result = await _userService
                .GetCurrentUserInfrastructure()
                .OikDataApi
                .GetImpulseArchiveSlices
                (
                    request.Analog.ParseTmAnalog(),
                    new TmAnalogRetroFilter(request.StartTime.Value, request.EndTime.Value, request.Step)
                );

            // Only Retro is filled here, with each archive value mapped to a QueryInstant DTO.
            return new QueryInstant.Response
            {
                Retro = _mapper.Map<List<QueryInstant.Response.Dto>>(result),
            };
        }
    }
}
