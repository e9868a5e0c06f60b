using Dapper;
using FluentValidation;
using Belbeno.Oik.Web.Infrastructure.Models;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;

namespace Belbeno.Oik.Web.Features.Documents
{
	/// <summary>
	/// The stored content of a CIM scheme or an Excel dashboard the current user may read, as the
	/// PDF query answers a PDF: 404 without content, 403 without the right.
	/// </summary>
	public class QueryDocumentContent
	{
		public class Request : IRequest<byte[]>
		{
			public Guid Id { get; init; }

			/// <summary>Set by the route: CimScheme or ExcelDashboard.</summary>
			public DocumentType DocType { get; set; }
		}

		public class RequestValidator : AbstractValidator<Request>
		{
			public RequestValidator()
			{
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
				using var sql = _userService.GetCurrentUserInfrastructure(false).CreateOikSqlConnection();
				await sql.OpenAsync(cancellationToken);
				var query = request.DocType == DocumentType.ExcelDashboard
					? @"SELECT content, doc.user_id, doc.group_id FROM oik_doc AS doc
					      LEFT JOIN oik_doc_excel_dashboard AS c ON doc.id = c.id WHERE doc.id = @Id"
					: @"SELECT content, doc.user_id, doc.group_id FROM oik_doc AS doc
					      LEFT JOIN oik_doc_cim_scheme AS c ON doc.id = c.id WHERE doc.id = @Id";
				var result = await sql.DbConnection
					.QueryFirstOrDefaultAsync<(byte[] Content, int? UserId, int? GroupId)>(query, new { request.Id });
				if (result.Content == null) throw new NotFoundException();
				if (!_userService.CanReadDocument(result.UserId, result.GroupId, user))
					throw new ForbiddenException();
				return result.Content;
			}
		}
	}
}
