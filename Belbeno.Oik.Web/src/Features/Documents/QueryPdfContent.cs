/*
 * Returns the stored PDF bytes of a document after a read check against the current user. One
 * query reads the document's owner and group together with the content from oik_doc_pdf. The
 * handler returns the raw byte array rather than a DTO.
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
    public class QueryPdfContent
    {
        public class Request : IRequest<byte[]>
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

        public class Handler : IRequestHandler<Request, byte[]>
        {
            private readonly IUserService _userService;

            public Handler(IUserService userService)
            {
                _userService = userService;
            }

            public async Task<byte[]> Handle(Request request, CancellationToken cancellationToken)
            {
                var user = _userService.GetCurrentUserInfo();
                var infrastructure = _userService.GetCurrentUserInfrastructure(false);
                using var sql = infrastructure.CreateOikSqlConnection();
                await sql.OpenAsync(cancellationToken);
                // The LEFT JOIN keeps the document row when it has no PDF, so content is NULL in
                // that case while user_id and group_id are still present.
                var query =
                    @"SELECT content, doc.user_id, doc.group_id
                              FROM oik_doc AS doc
                                LEFT JOIN oik_doc_pdf AS pdf ON doc.id = pdf.id
                              WHERE doc.id = @Id";
                var parameters = new
                {
                    Id = request.Id
                };

                // With no matching row, QueryFirstOrDefaultAsync returns the default tuple, whose
                // Content is null. A missing document and a document without a PDF therefore both
                // end in NotFoundException, and that happens before the read check.
                var result = await sql.DbConnection
                    .QueryFirstOrDefaultAsync<(byte[] Content, int? UserId, int? GroupId)>(query, parameters);
                if (result.Content == null) throw new NotFoundException();

                if (!_userService.CanReadDocument(result.UserId, result.GroupId, user))
                    throw new ForbiddenException();
                return result.Content;
            }
        }
    }
}
