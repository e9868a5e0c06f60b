using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Tm;

/// <summary>
/// Предоставляет интерфейс получения списка типов измерений
/// </summary>
public class QueryTmClassesAnalog
{
    /// <summary>
    /// Параметры запроса типов измерений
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
        /// Типы измерений
        /// </summary>
        [JsonProperty(PropertyName = "cl")]
        public List<TmClassAnalogDto> Classes { get; init; }

        /// <summary>
        /// Type entries are serialized with short keys "id" and "n", which clients read directly;
        /// renaming a key breaks those clients.
        /// </summary>
        public class TmClassAnalogDto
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
    /// Поиск типов измерений по заданным параметрам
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

            // This request takes no parameters, so every call returns the full list of measurement
            // types.
            var tmClasses = await infrastructure.OikDataApi.GetAnalogsClasses();

            // AutoMapper fills Id and Name, which means a mapping from the source type to
            // TmClassAnalogDto must be configured.
            return new Response
            {
                Classes = _mapper.Map<List<Response.TmClassAnalogDto>>(tmClasses)
            };
        }
    }
}
