/*
 * Returns one document's type, name, owner and group by its id, after checking that the current
 * user may read it. The handler reads a single row from oik_doc. The read check runs only once the
 * row is found, so a missing id gives NotFoundException and an unreadable one gives
 * ForbiddenException.
 */
using Dapper;
using FluentValidation;
using Belbeno.Oik.Web.Infrastructure.Models;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Belbeno.Oik.Web.Features.Documents
{
    public class QueryDocument
    {
        public class Request : IRequest<Response>
        {
            public Guid Id { get; init; }
        }

        public class RequestValidator : AbstractValidator<Request>
        {
            public RequestValidator()
            {
                // NotNull can never fail on a non-nullable Guid, so NotEmpty is the rule that
                // rejects Guid.Empty.
                RuleFor(q => q.Id).NotNull().NotEmpty();
            }
        }

        public class Response
        {
            [JsonProperty("typ")] public DocumentType DocType { get; init; }
            [JsonProperty("n")] public string Name { get; init; } = null!;
            /// <summary>
            /// Owner and group are sent to the client and also feed the read check in Handle.
            /// </summary>
            [JsonProperty("userId")] public int? UserId { get; init; } = null!;
            [JsonProperty("groupId")] public int? GroupId { get; init; } = null!;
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
                var infrastructure = _userService.GetCurrentUserInfrastructure(false);
                using var sql = infrastructure.CreateOikSqlConnection();
                await sql.OpenAsync(cancellationToken);
                var query =
                    @"SELECT doc_type, name, user_id, group_id
                              FROM oik_doc AS doc
                              WHERE doc.id = @Id";
                var parameters = new
                {
                    Id = request.Id
                };

                // No matching row yields null, which becomes NotFoundException before any rights
                // are checked.
                var result = await sql.DbConnection.QueryFirstOrDefaultAsync<Response>(query, parameters);
                if (result == null) throw new NotFoundException();

                // This overload takes no user argument, whereas the other handlers here pass the
                // user they fetched themselves.
                if (!_userService.CanReadDocument(result.UserId, result.GroupId))
                    throw new ForbiddenException();
                return result;
            }
        }
    }
}
