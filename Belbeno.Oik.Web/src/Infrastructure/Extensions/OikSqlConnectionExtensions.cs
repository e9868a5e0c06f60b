using System.Threading;
using System.Threading.Tasks;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Web
{
    public static class OikSqlConnectionExtensions
    {
        /// <summary>Beside the library's OpenAsync(): the handlers open their connections with the request's cancellation token.</summary>
        public static Task OpenAsync(this ICommonOikSqlConnection connection, CancellationToken cancellationToken)
            => connection.DbConnection.State == System.Data.ConnectionState.Open
                ? Task.CompletedTask
                : connection.DbConnection.OpenAsync(cancellationToken);
    }
}
