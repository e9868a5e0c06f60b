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
/// Предоставляет интерфейс поиска сигналов для множества устройств по заданным параметрам
/// </summary>
public class QueryTmStatusLookup
{
    /// <summary>
    /// Параметры запроса сигналов для множества устройств
    /// </summary>
    public class Request : IRequest<Response>
    {
        /// <summary>
        /// Идентификатор предыдущего состояния сигнала.
        /// Если параметр не задан, то фильтр не используется, и 
        /// соответственно также фильтр не используется, если планка размывания равна CommonMveStatuses.E2.
        /// </summary>
        [FromQuery(Name = "s2")] public int? S2Status { get; init; }

        /// <summary>
        /// Фильтр по атрибутам сигналов.
        /// Если комбинация атрибутов не задана, то фильтр не используется, и показываются все сигналы.
        /// </summary>
        [FromQuery(Name = "f")] public TmFlags? Flags { get; init; }

        /// <summary>
        /// Фильтр по времени изменения состояния.
        /// Если параметр не задан, то фильтр не используется.
        /// </summary>
        [FromQuery(Name = "cto")] public TmTagFilterTimeOption? ChangeTimeOption { get; init; }

        /// <summary>
        /// Временние отклонение для <see cref="ChangeTimeOption"/> в минутах.
        /// Положительные значения - меньше отклонение от текущего времени, отрицательные - больше.
        /// </summary>
        [FromQuery(Name = "ctm")] public int ChangeTimeMinutes { get; init; } = 60;

        /// <summary>
        /// Фильтр по времени обновления состояния.
        /// Если параметр не задан, то фильтр не используется.
        /// </summary>
        [FromQuery(Name = "uto")] public TmTagFilterTimeOption? UpdateTimeOption { get; init; }

        /// <summary>
        /// Временние отклонение для <see cref="UpdateTimeOption"/> в минутах.
        /// Положительные значения - меньше отклонение от текущего времени, отрицательные - больше.
        /// </summary>
        [FromQuery(Name = "utm")] public int UpdateTimeMinutes { get; init; } = 60;

        /// <summary>
        /// Идентификаторы типов сигналов через запятые, для фильтрации по выбранным типам
        /// </summary>
        [FromQuery(Name = "cl")] public string? ClassIds { get; init; }
    }

    /// <summary>
    /// Возвращаемый тип запроса
    /// </summary>        
    public class Response
    {
        /// <summary>
        /// Заполненные поля данных сигналов по критериям запроса
        /// </summary>
        [JsonProperty(PropertyName = "s")]
        public List<SharedTmStatusDto> Statuses { get; init; }
    }

    /// <summary>        
    /// Поиск сигналов для множества устройств по заданным параметрам
    /// </summary>
    public class Handler : IRequestHandler<Request, Response>
    {
        /// <summary>
        /// Both dependencies are injected per handler; the handler keeps no other state.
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
            // Lookup goes through the current user's infrastructure, so results depend on the
            // caller.
            var infrastructure = _userService.GetCurrentUserInfrastructure();

            // The filter starts empty, and each parameter that is set narrows it.
            var tmStatusFilter = TmStatusFilter.Create();
            // A null S2 status is passed through as is; the request's own comment says an unset
            // value means no filter on the previous state.
            tmStatusFilter.AddS2Status(request.S2Status);
            if (request.ClassIds != null)
            {
                // Each comma-separated part goes through int.Parse, so an empty or non-numeric
                // part throws a FormatException. The null check keeps an absent parameter from
                // filtering out every type.
                tmStatusFilter.AddClassIdList(request.ClassIds?.Split(',').Select(int.Parse));
            }
            // A missing flags parameter becomes the default enum value, which by the request's own
            // rule means no flag filter.
            tmStatusFilter.Flags = request.Flags.GetValueOrDefault();
            // The minutes default to 60 and are passed even when no time option is set; the option
            // decides whether the time filter applies.
            tmStatusFilter.AddChangeTime(request.ChangeTimeOption, request.ChangeTimeMinutes);
            tmStatusFilter.AddUpdateTime(request.UpdateTimeOption, request.UpdateTimeMinutes);

            // One lookup covers all devices at once.
            var tmStatuses = await infrastructure.OikDataApi.LookupStatuses(tmStatusFilter);


            // An empty result maps to an empty list, so the "s" field is still present in the
            // JSON.
            return new Response
            {
                Statuses = _mapper.Map<List<SharedTmStatusDto>>(tmStatuses)
            };
        }
    }
}
