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

namespace Belbeno.Oik.Web
{
    public static class StringExtensions
    {
        /// <summary>The handlers' form of string.IsNullOrEmpty on an address list or id list.</summary>
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);
    }
}
