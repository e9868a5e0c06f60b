/*
 * Copies an ExtendedUserData into the presentation model. GroupId becomes Group and UserPassword
 * becomes UserTelecontrolPassword, and the other members keep their names.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Models;

namespace Belbeno.Oik.Webadmin.Extensions;

public static class ExtendedUserDataExtensions
{
    public static ExtendedUserDataPresentation ToPresentation(this ExtendedUserData data)
    {
        return new ExtendedUserDataPresentation()
        {
            UserId = data.UserId,
            Group = data.GroupId,
            UserNickname = data.UserNickname,
            UserTelecontrolPassword = data.UserPassword,
            KeyId = data.KeyId,
            Rights = data.Rights
        };
    }
}
