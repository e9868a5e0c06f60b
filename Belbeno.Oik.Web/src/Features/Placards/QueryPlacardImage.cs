/*
 * Returns the icon of one placard type as text. Handle reads the icon column for the requested
 * type id and throws NotFoundException when nothing comes back. Otherwise it decodes the stored
 * bytes as UTF-8 and returns the resulting string.
 */
using System.Text;
using Dapper;
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Infrastructure.Models;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;

namespace Belbeno.Oik.Web.Features.Placards;

public class QueryPlacardImage
{
    public class Request : IRequest<string>
    {
        public int Id { get; init; }
    }
    
    public class RequestValidator : AbstractValidator<Request>
    {
        public RequestValidator()
        {
            // For an int, NotEmpty rejects the default value 0, so id 0 never reaches the query.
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
            var infrastructure = _userService.GetCurrentUserInfrastructure(true);
            
            using ICommonOikSqlConnection sql = infrastructure.CreateOikSqlConnection();
            
            await sql.OpenAsync(cancellationToken);
     
            const string query = @"SELECT icon
                              FROM oik_placards_types
                              WHERE id = @Id";

            var parameters = new
            {
                Id = request.Id
            };
        
            var result = await sql.DbConnection.QueryFirstOrDefaultAsync<byte[]>(query, parameters);

            // This covers both a type id with no row and a row whose icon is NULL, because
            // QueryFirstOrDefaultAsync returns null for a byte array in either case.
            if (result is null)
                throw new NotFoundException();
            
            // The icon is stored as bytes but is returned as UTF-8 text, so invalid byte sequences
            // are replaced rather than rejected.
            return Encoding.UTF8.GetString(result);
        }
    }
}
