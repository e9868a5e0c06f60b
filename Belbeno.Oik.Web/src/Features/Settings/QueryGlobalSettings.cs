using System.Text;
using Dapper;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;

namespace Belbeno.Oik.Web.Features.Settings;

/// <summary>
/// The client settings shared by every user, as stored (JSON, the desktop client's application
/// settings item); empty when none are stored, and the client keeps its defaults.
/// </summary>
public class QueryGlobalSettings
{
    /// <summary>The item of oik_itembynumid holding them.</summary>
    public const int ItemIdForAppSettings = 100;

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
            using var sql = _userService.GetCurrentUserInfrastructure(false).CreateOikSqlConnection();
            await sql.OpenAsync(cancellationToken);
            var json = await sql.DbConnection.QueryFirstOrDefaultAsync<string>(
                "SELECT json1 FROM oik_itembynumid WHERE id = @Id", new { Id = ItemIdForAppSettings });
            return Encoding.UTF8.GetBytes(json ?? string.Empty);
        }
    }
}
