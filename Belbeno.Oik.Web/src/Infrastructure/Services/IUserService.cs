using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Infrastructure.Services
{
    /// <summary>
    /// The signed-in user of the current request: the user's own TM connection and database access,
    /// the user's info and rights, and the document read rules.
    /// </summary>
    public interface IUserService
    {
        /// <summary>
        /// The infrastructure of the request's user. Throws TokenException when the request carries no
        /// live session, and ServerNotConnectedException when requireConnection is set and the user's TM
        /// link is down.
        /// </summary>
        UserInfrastructure GetCurrentUserInfrastructure(bool requireConnection = true);

        UserInfo GetCurrentUserInfo();

        bool CanReadAllDocuments(UserInfo user);

        bool CanReadCollectiveDocuments(UserInfo user);

        bool CanReadGroupDocuments(UserInfo user);

        /// <summary>
        /// A document without owner and group is collective; with a group, of that group; else the
        /// owner's own.
        /// </summary>
        bool CanReadDocument(int? userId, int? groupId, UserInfo user = null);
    }
}
