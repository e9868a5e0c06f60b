/*
 * Answers whether an active placard of a given type already uses a given index. A request without
 * an index returns false at once, without opening a connection. Otherwise a single EXISTS query on
 * the current user's SQL connection decides the result, which is sent as the field "r".
 */
using Dapper;
using FluentValidation;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Placards;

/// <summary>
/// Whether an active placard of the type already has the index. A placard without an index never
/// conflicts.
/// </summary>
public class QueryPlacardIndexTaken
{
    public class Request : IRequest<Response>
    {
        [FromQuery(Name = "typeid")]
        public int TypeId { get; init; }

        [FromQuery(Name = "index")]
        public int? Index { get; init; }
    }

    public class RequestValidator : AbstractValidator<Request>
    {
        public RequestValidator()
        {
            // For an int, NotEmpty rejects 0, so type id 0 fails validation.
            RuleFor(q => q.TypeId).NotEmpty();
        }
    }

    public class Response
    {
        [JsonProperty("r")]
        public bool Result { get; init; }
    }

    public class Handler : IRequestHandler<Request, Response>
    {
        private readonly IUserService _userService;

        public Handler(IUserService userService)
        {
            _userService = userService;
        }

        public async Task<Response> Handle(Request request, CancellationToken cancellationToken)
        {
            // A missing index can never clash, so the answer is false without touching the
            // database.
            if (!request.Index.HasValue)
                return new Response { Result = false };

            using var sql = _userService.GetCurrentUserInfrastructure(false).CreateOikSqlConnection();
            await sql.OpenAsync(cancellationToken);
            // EXISTS always yields exactly one boolean row, which is why QuerySingleAsync is used.
            const string query =
                @"SELECT EXISTS(SELECT 1 FROM oik_placards_active WHERE type_id = @TypeId AND index = @Index)";
            return new Response
            {
                Result = await sql.DbConnection.QuerySingleAsync<bool>(query, new { request.TypeId, request.Index })
            };
        }
    }
}
