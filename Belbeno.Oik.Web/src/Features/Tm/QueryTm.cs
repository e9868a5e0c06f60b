/*
 * Serves a request for current data of status signals and analog measurements, named by
 * comma-separated addresses in the query keys s and a. The validator rejects a request where both
 * strings are null or empty. The handler parses each string into tag objects and runs four
 * data-API calls of the current user's infrastructure on them concurrently. It then maps the same
 * lists to shared DTOs, returned under the same short JSON keys. A malformed address throws
 * TmAddrParserException before any data call starts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Shared.Models;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Tm
{
    public class QueryTm
    {
        public class Request : IRequest<Response>
        {
            // s -> statuses, a -> analogs
            [FromQuery(Name = "s")]
            public string Statuses { get; init; }

            [FromQuery(Name = "a")]
            public string Analogs { get; init; }
        }

        public class RequestValidator : AbstractValidator<Request>
        {
            public RequestValidator()
            {
                // The rule is on the whole request, so one list may be missing as long as the
                // other is non-empty; the message says at least one signal or measurement is
                // required.
                RuleFor(q => q)
                    .Must(q => !string.IsNullOrEmpty(q.Statuses) || !string.IsNullOrEmpty(q.Analogs))
                    .WithMessage("Требуется задать хотя бы один сигнал или измерения");
            }
        }

        public class Response
        {
            [JsonProperty("s")]
            public List<SharedTmStatusDto> Statuses { get; init; }

            [JsonProperty("a")]
            public List<SharedTmAnalogDto> Analogs { get; init; }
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

                // A null or empty string yields an empty list, so a request with only one of the
                // two keys still reaches the data calls.
                var tmStatuses = TmTagsParser.ParseTmStatusList(request.Statuses).ToList();
                var tmAnalogs = TmTagsParser.ParseTmAnalogList(request.Analogs).ToList();

                // The lists are mapped only after all four calls finish; if any call faults,
                // WhenAll rethrows and no response is built.
                await Task.WhenAll(
                    infrastructure.OikDataApi.UpdateTagsPropertiesAndClassData(tmAnalogs),
                    infrastructure.OikDataApi.UpdateAnalogs(tmAnalogs),
                    
                    infrastructure.OikDataApi.UpdateTagsPropertiesAndClassData(tmStatuses),
                    infrastructure.OikDataApi.UpdateStatuses(tmStatuses));

                return new Response
                {
                    Statuses = _mapper.Map<List<SharedTmStatusDto>>(tmStatuses),
                    Analogs = _mapper.Map<List<SharedTmAnalogDto>>(tmAnalogs)
                };
            }
        }
    }
}
