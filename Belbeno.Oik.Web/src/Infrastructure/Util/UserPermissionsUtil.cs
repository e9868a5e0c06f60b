/*
 * Combines the server's access flags with the user's own rights into one UserPermissions value. It
 * starts from the zero value and ORs in one flag for each right that is granted.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Shared.Models;
using Belbeno.Oik.Web.Infrastructure.Models;

namespace Belbeno.Oik.Web.Infrastructure.Util
{
    public static class UserPermissionsUtil
    {
        public static UserPermissions PrepareUserPermissions(TmSecurityAccessFlags accessFlags, TmUserInfo tmUserInfo)
        {
            var permissions = default(UserPermissions);

            if (accessFlags.HasFlag(TmSecurityAccessFlags.AccessTm))
                permissions |= UserPermissions.Tm;

            if (accessFlags.HasFlag(TmSecurityAccessFlags.AccessRetro))
                permissions |= UserPermissions.Retro;

            if (accessFlags.HasFlag(TmSecurityAccessFlags.AccessEvents))
                permissions |= UserPermissions.Events;

            // Acknowledgement, document-reading and blocking rights depend on the user's rights
            // alone; no access flag is checked for them.
            if (tmUserInfo.HasAccess(TmUserPermissions.ACKNOWLEDGE))
                permissions |= UserPermissions.Ack;

            // Setting statuses, setting analogs and telecontrol each need both the access flag and
            // the matching user right; either one alone adds nothing.
            if (accessFlags.HasFlag(TmSecurityAccessFlags.AccessSetStatus) &&
                tmUserInfo.HasAccess(TmUserPermissions.SET_STATUS))
                permissions |= UserPermissions.SetStatus;

            if (accessFlags.HasFlag(TmSecurityAccessFlags.AccessSetAnalog) &&
                tmUserInfo.HasAccess(TmUserPermissions.SET_ANALOG))
                permissions |= UserPermissions.SetAnalog;

            if (accessFlags.HasFlag(TmSecurityAccessFlags.AccessTelecontrol) &&
                tmUserInfo.HasAccess(TmUserPermissions.CONTR_HEAD))
                permissions |= UserPermissions.Telecontrol;

            if (tmUserInfo.HasAccess(TmUserPermissions.ALL_DOCUMENTS))
                permissions |= UserPermissions.ReadAllDocuments;

            // Collective documents follow the ADMIN right and group documents follow the
            // ARCHIVATION right, so granting either of those rights turns on the matching flag.
            if (tmUserInfo.HasAccess(TmUserPermissions.ADMIN))
                permissions |= UserPermissions.ReadCollectiveDocuments;

            if (tmUserInfo.HasAccess(TmUserPermissions.ARCHIVATION))
                permissions |= UserPermissions.ReadGroupDocuments;

            if (tmUserInfo.HasAccess(TmUserPermissions.BLOCKING))
                permissions |= UserPermissions.BlockManually;

            return permissions;
        }
    }
}
