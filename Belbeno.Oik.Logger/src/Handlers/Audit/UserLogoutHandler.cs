/*
 * Records an audit entry saying the user has left the system, for messages on the topic Action
 * names. FinalizeResult reads the whole payload as the user name and then sets a fixed text.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Native.Utils;

namespace Belbeno.Oik.Logger.Handlers.Audit;

/// <summary>
/// Обработчик выхода из системы.
/// </summary>
public class UserLogoutHandler : Handler
{
    /// <inheritdoc />
    public override MqttKnownTopic Action => MqttKnownTopic.DenyAccess;

    /// <inheritdoc />
    protected override TmUserActionCategory Category => TmUserActionCategory.Audit;

    /// <inheritdoc />
    protected override string StateString => "Выход";

    /// <inheritdoc />
    protected override void FinalizeResult(byte[] payload)
    {
        var username = TmNativeUtil.BytesToString(payload);

        // A null or empty name leaves Result.Username untouched, so any value already there stays
        // and only the text is written.
        if (!string.IsNullOrEmpty(username))
        {
            Result.Username = username;
        }

        Result.Text = "Пользователь вышел из системы";
    }
}
