/*
 * Returns a document's stored SVG content as a string. The handler opens a SQL connection for the
 * current user's infrastructure, reads the content bytes for the document id, and decodes them.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using FluentValidation;
using Belbeno.Oik.Web.Infrastructure.Models;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;

namespace Belbeno.Oik.Web.Features.Documents
{
	public class QuerySvgContent
	{
		public class Request : IRequest<string>
		{
			public Guid Id { get; init; }
		}

		public class RequestValidator : AbstractValidator<Request>
		{
			public RequestValidator()
			{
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
				_userService.GetCurrentUserInfo();
				
				var commonInfrastructure = _userService.GetCurrentUserInfrastructure();

				using var sql = commonInfrastructure.CreateOikSqlConnection();
				
				await sql.OpenAsync(cancellationToken);

				// Through the LEFT JOIN, a document without an svg row yields null content, and a
				// missing document yields no row. Either case gives a null array below and
				// NotFoundException.
				var queryModel =
					@"SELECT content
                              FROM oik_doc AS doc
                                LEFT JOIN oik_doc_svg AS svg ON doc.id = svg.id
                              WHERE doc.id = @Id";
				
				var content = await sql.DbConnection.QueryFirstOrDefaultAsync<byte[]>(queryModel, new {Id = request.Id});
				
				if (content == null)
				{
					throw new NotFoundException();
				}
				
				// Encoding.UTF8.GetString keeps a leading byte order mark as a U+FEFF character
				// instead of removing it.
				return Encoding.UTF8.GetString(content);
			}
		}
	}
}
