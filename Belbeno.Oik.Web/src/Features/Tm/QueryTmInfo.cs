/*
 * Returns descriptive data for the status signals and analog measurements named in two query
 * strings. The validator rejects a request only when both strings are null or empty. The handler
 * parses each string into tag objects, runs four data-API calls over those lists at once, then
 * maps the same lists into the response DTOs. The mapping must wait for the calls, since it reads
 * the filled tag objects.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Tm;

/// <summary>
/// Предоставляет интерфейс получения информации о сигнале или измерении
/// </summary>
public class QueryTmInfo
{
    /// <summary>
    /// Параметры запроса сигналов и измерений
    /// </summary>
    public class Request : IRequest<Response>
    {
        /// <summary>
        /// Идентификаторы сигналов через запятые или в формате NGP:BlockNumber:DpNumber
        /// </summary>
        [FromQuery(Name = "s")] public string? Statuses { get; init; }

        /// <summary>
        /// Идентификаторы измерений через запятые или в формате NGP:BlockNumber:Index
        /// </summary>
        [FromQuery(Name = "a")] public string? Analogs { get; init; }
    }

    /// <summary>
    /// Проверка запроса по описанным правилам
    /// </summary>
    public class RequestValidator : AbstractValidator<Request>
    {
        public RequestValidator()
        {
            // The rule covers the whole request and passes if either string has content. For
            // example, s="1,2" with no a passes, while both missing or both "" fail. A
            // whitespace-only string counts as content here.
            RuleFor(q => q).Must(q => !string.IsNullOrEmpty(q.Statuses) || !string.IsNullOrEmpty(q.Analogs))
                .WithMessage("Требуется задать хотя бы один сигнал или измерение");
        }
    }

    /// <summary>
    /// Возвращаемый тип запроса
    /// </summary>
    public class Response
    {
        /// <summary>
        /// Сигналы
        /// </summary>
        [JsonProperty(PropertyName = "s")]
        public List<StatusDto> Statuses { get; init; }

        /// <summary>
        /// Измерения
        /// </summary>
        [JsonProperty(PropertyName = "a")]
        public List<AnalogDto> Analogs { get; init; }

        public class StatusDto
        {
            /// <summary>
            /// A class id of 0 is left out of the JSON because DefaultValueHandling.Ignore drops
            /// default values.
            /// </summary>
            [JsonProperty(PropertyName = "cl", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public int ClassId { get; init; }

            [JsonProperty(PropertyName = "n")]
            public string Name { get; init; }

            [JsonProperty(PropertyName = "imp")]
            public int Importance { get; init; }

            [JsonProperty(PropertyName = "ns")]
            public int NormalStatus { get; init; }

            /// <summary>
            /// This and the four flag arrays below are omitted from the JSON when null, so clients
            /// must treat a missing key as no data.
            /// </summary>
            [JsonProperty(PropertyName = "capt", NullValueHandling = NullValueHandling.Ignore)]
            public string[] Captions { get; init; }

            [JsonProperty(PropertyName = "f1", NullValueHandling = NullValueHandling.Ignore)]
            public string[] Flag1 { get; init; }

            [JsonProperty(PropertyName = "f2", NullValueHandling = NullValueHandling.Ignore)]
            public string[] Flag2 { get; init; }

            [JsonProperty(PropertyName = "f3", NullValueHandling = NullValueHandling.Ignore)]
            public string[] Flag3 { get; init; }

            [JsonProperty(PropertyName = "f4", NullValueHandling = NullValueHandling.Ignore)]
            public string[] Flag4 { get; init; }
        }

        public class AnalogDto
        {
            [JsonProperty(PropertyName = "cl", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public int ClassId { get; init; }

            [JsonProperty(PropertyName = "n")]
            public string Name { get; init; }

            [JsonProperty(PropertyName = "u")]
            public string Unit { get; init; }

            [JsonProperty(PropertyName = "pr")]
            public int Precision { get; init; }

            /// <summary>
            /// A teleregulation equal to its type's default value is omitted from the JSON.
            /// </summary>
            [JsonProperty(PropertyName = "tr", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public TmTeleregulation Teleregulation { get; init; }
        }
    }

    /// <summary>
    /// Получение информации о сигнале или измерении
    /// </summary>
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
            // Each request uses the data API of the current user's infrastructure.
            var infrastructure = _userService.GetCurrentUserInfrastructure();

            // ToList fixes one set of tag objects, so the objects passed to the update calls are
            // the same ones mapped into the response.
            var tmStatuses = TmTagsParser.ParseTmStatusList(request.Statuses).ToList();
            var tmAnalogs = TmTagsParser.ParseTmAnalogList(request.Analogs).ToList();

            // The properties-and-class call and the value call for each list run concurrently on
            // the same objects. If any task fails, the await rethrows and no response is built.
            await Task.WhenAll(
                infrastructure.OikDataApi.UpdateTagsPropertiesAndClassData(tmAnalogs),
                infrastructure.OikDataApi.UpdateAnalogs(tmAnalogs),
                infrastructure.OikDataApi.UpdateTagsPropertiesAndClassData(tmStatuses),
                infrastructure.OikDataApi.UpdateStatuses(tmStatuses)
            );

            // Both lists are always present in the response, so a list that was not requested
            // still appears, possibly empty.
            return new Response
            {
                Statuses = _mapper.Map<List<Response.StatusDto>>(tmStatuses),
                Analogs = _mapper.Map<List<Response.AnalogDto>>(tmAnalogs)
            };
        }
    }
}
