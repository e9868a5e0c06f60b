/*
 * Records an audit entry for a user logging in, for messages on the topic Action names.
 * FinalizeResult reads the whole payload as the user name and then sets a fixed text.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Native.Utils;

namespace Belbeno.Oik.Logger.Handlers.Audit;

/// <summary>
/// Обработчик входа в систему.
/// </summary>
public class UserLoginHandler : Handler
{
    /// <inheritdoc />
    public override MqttKnownTopic Action => MqttKnownTopic.AuthenticateSuccess;

    /// <inheritdoc />
    protected override TmUserActionCategory Category => TmUserActionCategory.Audit;

    /// <inheritdoc />
    protected override string StateString => "Вход";

    /// <inheritdoc />
    protected override void FinalizeResult(byte[] payload)
    {
        var username = TmNativeUtil.BytesToString(payload);

        // A null or empty name leaves Result.Username untouched rather than blanking it, so any
        // value already there is kept.
        if (!string.IsNullOrEmpty(username))
        {
            Result.Username = username;
        }

        Result.Text = "Пользователь вошёл в систему";
    }
}
