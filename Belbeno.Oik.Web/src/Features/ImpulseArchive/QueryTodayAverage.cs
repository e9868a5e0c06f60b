/*
 * Returns stepped averages for one analog point from the start of the current local day up to now.
 * It reuses the average archive call and the AverageRetroDto shape shared with QueryAverage, so
 * only the analog and step come from the client.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Infrastructure.Services;
using AutoMapper;
using FluentValidation;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.ImpulseArchive;

public class QueryTodayAverage
{
    public class Request : IRequest<Response>
    {
        public string Analog { get; init; }
        
        /// <summary>
        /// Defaults to 60 when the client omits it; the validator accepts 0 up to 2,419,200.
        /// </summary>
        public int Step { get; init; } = 60;
    }

    public class RequestValidator : AbstractValidator<Request>
    {
        public RequestValidator()
        {
            RuleFor(x => x.Analog)
                .NotNull()
                .NotEmpty();

            RuleFor(x => x.Step)
                .InclusiveBetween(0, 60 * 60 * 24 * 28);
        }
    }
    
    public class Response
    {
        public List<AverageRetroDto> Retro { get; init; }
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
            // DateTime.Today and DateTime.Now use the server's local clock, so a request at 09:30
            // covers 00:00 to 09:30 of that day; each call gives a different end time.
            var result = await _userService
                .GetCurrentUserInfrastructure()
                .OikDataApi
                .GetImpulseArchiveAverage
                (
                    request.Analog.ParseTmAnalog(),
                    new TmAnalogRetroFilter(DateTime.Today, DateTime.Now, request.Step)
                );

            return new Response
            {
                Retro = _mapper.Map<List<AverageRetroDto>>(result),
            };
        }
    }
}

/// <summary>
/// Row shape for average results in both average queries, with one-letter JSON names; isU is
/// omitted when false.
/// </summary>
public class AverageRetroDto
{
    [JsonProperty("v")]
    public float AvgValue { get; init; }
        
    [JsonProperty("i")]
    public float MinValue { get; init; }
        
    [JsonProperty("a")]
    public float MaxValue { get; init; }

    [JsonProperty("t")]
    public DateTime? Time { get; init; }
        
    [JsonProperty("isU", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public bool IsUnreliable { get; init; }
}
