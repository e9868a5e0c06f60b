using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Shared.Models;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Tm;

/// <summary>
/// Предоставляет интерфейс поиска измерений для множества устройств по заданным параметрам
/// </summary>
public class QueryTmAnalogLookup
{
    /// <summary>
    /// Параметры запроса измерений для множества устройств
    /// </summary>
    public class Request : IRequest<Response>
    {
        /// <summary>
        /// Фильтр по атрибутам измерений.
        /// Если комбинация атрибутов не задана, то фильтр не используется, и показываются все измерения.
        /// </summary>
        [FromQuery(Name = "f")] public TmFlags? Flags { get; init; }

        /// <summary>
        /// Фильтр по времени изменения значения.
        /// Если параметр не задан, то фильтр не используется.
        /// </summary>
        [FromQuery(Name = "cto")] public TmTagFilterTimeOption? ChangeTimeOption { get; init; }

        /// <summary>
        /// Временние отклонение для <see cref="ChangeTimeOption"/> в минутах.
        /// Положительные значения - меньше отклонение от текущего времени, отрицательные - больше.
        /// </summary>
        [FromQuery(Name = "ctm")] public int ChangeTimeMinutes { get; init; } = 60;

        /// <summary>
        /// Фильтр по времени обновления значения.
        /// Если параметр не задан, то фильтр не используется.
        /// </summary>
        [FromQuery(Name = "uto")] public TmTagFilterTimeOption? UpdateTimeOption { get; init; }

        /// <summary>
        /// Временние отклонение для <see cref="UpdateTimeOption"/> в минутах.
        /// Положительные значения - меньше отклонение от текущего времени, отрицательные - больше.
        /// </summary>
        [FromQuery(Name = "utm")] public int UpdateTimeMinutes { get; init; } = 60;

        /// <summary>
        /// Идентификаторы типов измерений через запятые, для фильтрации по выбранным типам
        /// </summary>
        [FromQuery(Name = "cl")] public string? ClassIds { get; init; }
    }

    /// <summary>
    /// Возвращаемый тип запроса
    /// </summary>        
    public class Response
    {
        /// <summary>
        /// Заполненные поля данных измерений по критериям запроса
        /// </summary>
        [JsonProperty(PropertyName = "a")]
        public List<SharedTmAnalogDto> Analogs { get; init; }
    }

    /// <summary>        
    /// Поиск измерений для множества устройств по заданным параметрам
    /// </summary>
    public class Handler : IRequestHandler<Request, Response>
    {
        /// <summary>
        /// Both dependencies are injected per handler; the handler keeps no other state, so one
        /// instance can serve any request.
        /// </summary>
        private readonly IUserService _userService;
        private readonly IMapper _mapper;

        public Handler(IUserService userService, IMapper mapper)
        {
            _userService = userService;
            _mapper = mapper;
        }

        public async Task<Response> Handle(Request request, CancellationToken cancellationToken)
        {
            // Data is read through the current user's infrastructure, so results depend on who is
            // calling and each user queries their own data API.
            var infrastructure = _userService.GetCurrentUserInfrastructure();

            // The filter starts empty; every step below narrows it, and an unset parameter leaves
            // that part open.
            var tmAnalogFilter = TmAnalogFilter.Create();
            if (request.ClassIds != null)
            {
                // Each comma-separated part goes through int.Parse, so an empty part (as in "1,,2"
                // or a trailing comma) or a non-number throws a FormatException instead of being
                // skipped. The null check is what keeps an absent parameter from filtering out
                // every type.
                tmAnalogFilter.AddClassIdList(request.ClassIds?.Split(',').Select(int.Parse));
            }
            // A missing flags parameter becomes the default enum value, which by the request's own
            // rule means no flag filter.
            tmAnalogFilter.Flags = request.Flags.GetValueOrDefault();
            // The minutes are always passed, defaulting to 60, even when no time option is given;
            // the option alone decides whether the time filter applies.
            tmAnalogFilter.AddChangeTime(request.ChangeTimeOption, request.ChangeTimeMinutes);
            tmAnalogFilter.AddUpdateTime(request.UpdateTimeOption, request.UpdateTimeMinutes);

            // One lookup covers all devices at once; the filter is not touched after this call.
            var tmAnalogs = await infrastructure.OikDataApi.LookupAnalogs(tmAnalogFilter);


            // An empty lookup maps to an empty list, so the "a" field is still present in the
            // JSON.
            return new Response
            {
                Analogs = _mapper.Map<List<SharedTmAnalogDto>>(tmAnalogs)
            };
        }
    }
}
