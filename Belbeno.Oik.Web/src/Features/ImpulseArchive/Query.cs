/*
 * Handles impulse-archive queries for a single analog point over a validated time range.
 * QueryAverage passes a step to the archive and returns rows with average, minimum and maximum
 * values. QueryInstant passes no step and returns individual values with their time and
 * reliability flag. Each handler parses the analog address string, builds a TmAnalogRetroFilter,
 * calls the current user's OikDataApi and maps the rows. The mapping relies on the profile
 * declared here.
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

/// <summary>
/// Maps archive rows onto DTOs by matching member names; AverageRetroDto is also used by
/// QueryTodayAverage.
/// </summary>
public class ImpulseArchiveMapProfile : Profile
{
    public ImpulseArchiveMapProfile()
    {
        CreateMap<TmAnalogImpulseArchiveInstant, QueryInstant.Response.Dto>();
        CreateMap<TmAnalogImpulseArchiveAverage, AverageRetroDto>();
    }
}

public class QueryAverage
    {
        public class Request : IRequest<Response>
        {
            public string Analog { get; init; }
            
            public DateTime? StartTime { get; init; }
        
            public DateTime? EndTime { get; init; }
        
            /// <summary>
            /// Step is handed to the filter unchanged; the validator's upper bound 60*60*24*28 is
            /// 2,419,200, the number of seconds in 28 days, and 0 is allowed.
            /// </summary>
            public int Step { get; init; }
        }

        public class RequestValidator : AbstractValidator<Request>
        {
            public RequestValidator()
            {
                RuleFor(x => x.Analog)
                    .NotNull()
                    .NotEmpty();
            
                RuleFor(x => x.StartTime)
                    .NotNull();
            
                // GreaterThan makes equal start and end fail, so a zero-length range is rejected.
                RuleFor(x => x.EndTime)
                    .NotNull()
                    .GreaterThan(x => x.StartTime);
            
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
            
            /// <summary>
            /// Handle reads StartTime.Value and EndTime.Value, so it depends on the validator's
            /// NotNull rules having run.
            /// </summary>
            public async Task<Response> Handle(Request request, CancellationToken cancellationToken)
            {
                var result = await _userService
                    .GetCurrentUserInfrastructure()
                    .OikDataApi
                    .GetImpulseArchiveAverage
                    (
                        request.Analog.ParseTmAnalog(),
                        new TmAnalogRetroFilter(request.StartTime.Value, request.EndTime.Value, request.Step)
                    );

                return new Response
                {
                    Retro = _mapper.Map<List<AverageRetroDto>>(result),
                };
            }
        }
    }
    
    /// <summary>
    /// Same range rules as QueryAverage but without a step, returning recorded values one by one.
    /// </summary>
    public class QueryInstant
    {
        public class Request : IRequest<Response>
        {
            public string Analog { get; init; }
            
            public DateTime? StartTime { get; init; }
        
            public DateTime? EndTime { get; init; }
        }

        public class RequestValidator : AbstractValidator<Request>
        {
            public RequestValidator()
            {
                RuleFor(x => x.Analog)
                    .NotNull()
                    .NotEmpty();
            
                RuleFor(x => x.StartTime)
                    .NotNull();
            
                RuleFor(x => x.EndTime)
                    .NotNull()
                    .GreaterThan(x => x.StartTime);
            }
        }
        
        public class Response
        {
            public List<Dto> Retro { get; init; }
            
            public class Dto
            {
                [JsonProperty("v")]
                public float Value { get; init; } 
        
                [JsonProperty("t")]
                public DateTime? Time { get; init; }
        
                /// <summary>
                /// With DefaultValueHandling.Ignore, isU is omitted when false, so a reliable point
                /// serializes as only v and t.
                /// </summary>
                [JsonProperty("isU", DefaultValueHandling = DefaultValueHandling.Ignore)]
                public bool IsUnreliable { get; init; }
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
                // The instant query has no step, so the default value is passed as the filter's
                // step argument.
                var result = await _userService
                    .GetCurrentUserInfrastructure()
                    .OikDataApi
                    .GetImpulseArchiveInstant
                    (
                        request.Analog.ParseTmAnalog(),
                        new TmAnalogRetroFilter(request.StartTime.Value, request.EndTime.Value, default)
                    );

                return new Response
                {
                    Retro = _mapper.Map<List<Response.Dto>>(result),
                };
            }
        }
    }
