using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Tm;

/// <summary>
/// Предоставляет интерфейс получения списка типов сигналов
/// </summary>
public class QueryTmClassesStatus
{
    /// <summary>
    /// Параметры запроса типов сигналов
    /// </summary>
    public class Request : IRequest<Response>
    {
    }

    /// <summary>
    /// Возвращаемый тип запроса
    /// </summary>
    public class Response
    {
        /// <summary>
        /// Типы сигналов
        /// </summary>
        [JsonProperty(PropertyName = "cl")]
        public List<TmClassStatusDto> Classes { get; init; }

        /// <summary>
        /// Signal types use the same short keys as measurement types, so clients can parse both
        /// lists with the same code.
        /// </summary>
        public class TmClassStatusDto
        {
            /// <summary>
            /// Идентификатор
            /// </summary>
            [JsonProperty(PropertyName = "id")]
            public int Id { get; init; }

            /// <summary>
            /// Имя
            /// </summary>
            [JsonProperty(PropertyName = "n")]
            public string Name { get; init; }
        }
    }

    /// <summary>
    /// Поиск типов сигналов по заданным параметрам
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
            // Types are listed per current user, because the list comes from that user's own data
            // API.
            var infrastructure = _userService.GetCurrentUserInfrastructure();

            // This request takes no parameters, so every call returns the full list of signal
            // types.
            var tmClasses = await infrastructure.OikDataApi.GetStatusesClasses();

            // Mapping to TmClassStatusDto needs an AutoMapper profile for the source signal-type
            // object.
            return new Response
            {
                Classes = _mapper.Map<List<Response.TmClassStatusDto>>(tmClasses)
            };
        }
    }
}
