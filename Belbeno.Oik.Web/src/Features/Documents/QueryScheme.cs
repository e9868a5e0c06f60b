/*
 * Returns a scheme document's stored JSON content as a string once the current user is found
 * allowed to read it. The query joins oik_doc to oik_doc_scheme by id, so owner and group come
 * from the document row. The JSON is passed back unchanged, without parsing.
 */
using Dapper;
using FluentValidation;
using Belbeno.Oik.Web.Infrastructure.Models;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Belbeno.Oik.Web.Features.Documents
{
    public class QueryScheme
    {
        public class Request : IRequest<string>
        {
            public Guid Id { get; init; }
        }

        public class RequestValidator : AbstractValidator<Request>
        {
            public RequestValidator()
            {
                // NotEmpty rejects Guid.Empty, and NotNull cannot fail on a Guid.
                RuleFor(q => q.Id).NotNull().NotEmpty();
            }
        }

        public class Handler : IRequestHandler<Request, string>
        {
            private readonly IUserService _userService;

            public Handler(IUserService userService)
            {
                _userService = userService;
            }

            public async Task<string> Handle(Request request, CancellationToken cancellationToken)
            {
                var user = _userService.GetCurrentUserInfo();
                var infrastructure = _userService.GetCurrentUserInfrastructure(false);
                using var sql = infrastructure.CreateOikSqlConnection();
                await sql.OpenAsync(cancellationToken);
                // The LEFT JOIN keeps a document that has no scheme row, giving NULL content_json
                // alongside its owner and group.
                var query =
                    @"SELECT content_json, doc.user_id, doc.group_id
                              FROM oik_doc AS doc
                                LEFT JOIN oik_doc_scheme AS sch ON doc.id = sch.id
                              WHERE doc.id = @Id";
                var parameters = new
                {
                    Id = request.Id
                };

                var result = await sql.DbConnection
                    .QueryFirstOrDefaultAsync<(string Content, int? UserId, int? GroupId)>(query, parameters);
                // IsNullOrEmpty covers three cases: no row at all (default tuple, Content null), a
                // document without a scheme row, and an empty stored string. All three give
                // NotFoundException before the rights check.
                if (String.IsNullOrEmpty(result.Content)) throw new NotFoundException();

                if (!_userService.CanReadDocument(result.UserId, result.GroupId, user))
                    throw new ForbiddenException();
                return result.Content;
            }
        }
    }
}
