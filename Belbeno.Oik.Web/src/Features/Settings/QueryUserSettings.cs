using System.Text;
using Dapper;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;

namespace Belbeno.Oik.Web.Features.Settings;

/// <summary>
/// The signed-in user's settings as stored (JSON, where the desktop client keeps them); without
/// them, the shared default row (user -1); empty when neither is stored.
/// </summary>
public class QueryUserSettings
{
    public class Request : IRequest<byte[]>
    {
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
            const string query = "SELECT json2 FROM oik_user WHERE userid = @UserId";
            var json = await sql.DbConnection.QueryFirstOrDefaultAsync<string>(query, new { UserId = user.Id });
            if (string.IsNullOrEmpty(json))
                json = await sql.DbConnection.QueryFirstOrDefaultAsync<string>(query, new { UserId = -1 });
            return Encoding.UTF8.GetBytes(json ?? string.Empty);
        }
    }
}
