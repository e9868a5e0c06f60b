/*
 * Resolves a scheme document's Guid to the integer scheme_id stored in oik_doc_scheme, after
 * checking that the current user may read the document. A missing scheme throws NotFoundException,
 * and that test runs before the read check, which throws ForbiddenException.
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
    public class QuerySchemeId
    {
        public class Request : IRequest<int>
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

        public class Handler : IRequestHandler<Request, int>
        {
            private readonly IUserService _userService;

            public Handler(IUserService userService)
            {
                _userService = userService;
            }

            public async Task<int> Handle(Request request, CancellationToken cancellationToken)
            {
                var user = _userService.GetCurrentUserInfo();
                var infrastructure = _userService.GetCurrentUserInfrastructure(false);
                using var sql = infrastructure.CreateOikSqlConnection();
                await sql.OpenAsync(cancellationToken);

                // The LEFT JOIN lets owner and group be null when no document row matches the
                // scheme row.
                var query = @"SELECT sch.scheme_id, doc.user_id, doc.group_id
                              FROM oik_doc_scheme AS sch
                                LEFT JOIN oik_doc AS doc ON doc.id = sch.id
                              WHERE sch.id = @Id";
                var queryParams = new
                {
                    Id = request.Id
                };

                var scheme = await sql.DbConnection
                    .QueryFirstOrDefaultAsync<(int SchemeId, int? UserId, int? GroupId)>(query, queryParams);
                // When no row matches, the tuple keeps its default SchemeId of 0, so 0 stands for
                // not found. QuerySchemeBindings uses the same test but returns an empty list in
                // that case instead.
                var schemeId = scheme.SchemeId;

                if (schemeId == 0)
                    throw new NotFoundException();

                if (!_userService.CanReadDocument(scheme.UserId, scheme.GroupId, user))
                    throw new ForbiddenException();

                return schemeId;
            }
        }
    }
}
