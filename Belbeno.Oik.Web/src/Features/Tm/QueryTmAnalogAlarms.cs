/*
 * Returns the alarms set on one analog measurement whose address comes in the query key n. The
 * validator requires that address to be present and non-empty. The handler parses it, throwing
 * TmAddrParserException on a malformed address, asks the current user's data API for that analog's
 * alarms, and maps them to AlarmDto items. The reply uses short JSON keys: the list goes under
 * alrm and each alarm's fields under one- to three-letter names.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Tm
{
    public class QueryTmAnalogAlarms
    {
        public class Request : IRequest<Response>
        {
            // n -> name
            [FromQuery(Name = "n")]
            public string Analog { get; init; }
        }

        public class RequestValidator : AbstractValidator<Request>
        {
            public RequestValidator()
            {
                RuleFor(q => q.Analog)
                    .NotNull()
                    .NotEmpty();
            }
        }

        public class Response
        {
            [JsonProperty("alrm")]
            public List<AlarmDto> Alarms { get; init; }

            /// <summary>
            /// The JsonProperty names, not the C# property names, set the keys in the serialized
            /// reply, so renaming a property leaves the output unchanged while editing an attribute
            /// changes it.
            /// </summary>
            public class AlarmDto
            {
                [JsonProperty("t")]
                public TmAlarmType Type { get; init; }

                [JsonProperty("id")]
                public int Id { get; init; }

                [JsonProperty("n")]
                public string Name { get; init; }

                [JsonProperty("imp")]
                public int Importance { get; init; }

                [JsonProperty("iiu")]
                public bool IsInUse { get; init; }

                [JsonProperty("ia")]
                public bool IsActive { get; init; }

                [JsonProperty("ie")]
                public bool IsEditable { get; init; }

                [JsonProperty("tn")]
                public string ThresholdName { get; init; }

                [JsonProperty("sn")]
                public string StateName { get; init; }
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
                // Validation has already rejected null and empty input, so the only failure left
                // here is an address that TmAddr.TryParse refuses.
                var analog = TmTagsParser.ParseTmAnalog(request.Analog);
                var alarms = await _userService.GetCurrentUserInfrastructure().OikDataApi.GetAnalogAlarms(analog);

                return new Response
                {
                    Alarms = _mapper.Map<List<Response.AlarmDto>>(alarms)
                };
            }
        }
    }
}
