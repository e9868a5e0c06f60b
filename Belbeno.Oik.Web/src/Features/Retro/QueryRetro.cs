/*
 * Fetches the stored history of one analog value over a time range and returns it as a list of
 * DTOs. The validator fixes the allowed request shape. Handle parses the analog string, builds a
 * TmAnalogRetroFilter from the range and the step, and asks OikDataApi for the history. AutoMapper
 * then converts the result, using the map registered in RetroMapProfile.
 */
using AutoMapper;
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Retro;

public class QueryRetro
{
    public class Request : IRequest<Response>
    {
        public string Analog { get; init; }
        public DateTime? StartTime { get; init; }
        public DateTime? EndTime { get; init; }
        public int Step { get; init; }
        public int RetroIndex { get; init; }
    }

    public class RequestValidator : AbstractValidator<Request>
    {
        public RequestValidator()
        {
            RuleFor(q => q.Analog).NotNull().NotEmpty();
            RuleFor(q => q.StartTime).NotNull();
            // GreaterThan is strict, so a range whose end equals its start is rejected.
            RuleFor(q => q.EndTime).NotNull().GreaterThan(q => q.StartTime);
            // The upper bound is 4 × 7 × 24 × 60 × 60 = 2,419,200, which is four weeks counted in
            // seconds. A step of 0 is allowed.
            RuleFor(q => q.Step).InclusiveBetween(0, 4 * 7 * 24 * 60 * 60);
        }
    }
    
    public class Response
    {
        public List<AnalogRetroDto> Retro { get; init; }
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
            // The .Value calls assume that both times are already set. If a request with a null
            // time reaches this line, it throws InvalidOperationException.
            var analogRetro = await _userService.GetCurrentUserInfrastructure()
                .OikDataApi.GetAnalogRetro(request.Analog.ParseTmAnalog(),
                    new TmAnalogRetroFilter(request.StartTime.Value, request.EndTime.Value, request.Step),
                    request.RetroIndex);

            // The mapping comes from RetroMapProfile. Without that map registered, this call fails
            // at run time.
            return new Response
            {
                Retro = _mapper.Map<List<AnalogRetroDto>>(analogRetro)
            };
        }
    }
}
