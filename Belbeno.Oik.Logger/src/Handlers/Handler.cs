/*
 * Turns one received message payload into a user action record for the log. A subclass supplies
 * the topic, category and state text. TryHandle fills the common fields of a new Result, then
 * calls the subclass's FinalizeResult, which can parse the payload with Deserialize and add text
 * and extra fields. Any exception is printed and returns false, so the caller writes only finished
 * records.
 */
using System.Text.Json;
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Native.Utils;

namespace Belbeno.Oik.Logger.Handlers;

public abstract class Handler
{
    public abstract MqttKnownTopic Action { get; }
    protected abstract TmUserActionCategory Category { get; }
    protected abstract string StateString { get; }

    protected abstract void FinalizeResult(byte[] payload);

    public TmUserActionDto Result { get; private set; } = new();
    
    public bool TryHandle(byte[] payload, string username, DateTime time)
    {
        try
        {
            // Result is replaced before FinalizeResult runs, so an instance holds only the latest
            // message. After a failure it keeps the partly filled record.
            Result = new TmUserActionDto
            {
                Id = Guid.NewGuid(),
                Time = time,
                Username = username,
                Action = Action,
                Category = Category,
                State = StateString,
                Text = string.Empty,
                Importance = 0
            };
            FinalizeResult(payload);
            return true;
        }
        catch (Exception e)
        {
            Tms.PrintError("Ошибка при формировании пользовательского события: " + e.Message);
            return false;
        }
    }

    protected static T Deserialize<T>(byte[] payload)
    {
        var jsonText = TmNativeUtil.BytesToString(payload);
        // Both an empty decoded string and a JSON null throw ArgumentException, which TryHandle
        // turns into a false return.
        if (string.IsNullOrEmpty(jsonText))
        {
            throw new ArgumentException("Некорректный буфер сообщения");
        }

        var dto = JsonSerializer.Deserialize<T>(jsonText);
        if (dto == null)
        {
            throw new ArgumentException("Некорректный формат сообщения");
        }

        return dto;
    }
}
