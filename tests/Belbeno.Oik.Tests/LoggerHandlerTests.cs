/*
 * Checks the logger's message handlers through their TryHandle entry point. Each handler is given
 * a serialized payload, and the test compares the text it writes with an expected text. The tests
 * also cover payloads that a handler must refuse: empty input, a JSON null, truncated JSON and
 * event notes with no Elix.
 */
using Xunit;
using System.Text;
using System.Text.Json;
using Belbeno.Oik.Logger.Handlers;
using Belbeno.Oik.Logger.Handlers.Bindings;
using Belbeno.Oik.Logger.Handlers.Documents;
using Belbeno.Oik.Logger.Handlers.Events;
using Belbeno.Oik.Logger.Handlers.Operj;
using Belbeno.Oik.Logger.Handlers.Placards;
using Belbeno.Oik.Logger.Handlers.Settings;
using Belbeno.Oik.Logger.Handlers.Tm;
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Tests;

/// <summary>
/// The rules of the logger's handlers: the texts they write, and the messages they skip.
/// </summary>
public class LoggerHandlerTests
{
    /// <summary>
    /// Both times are fixed, so the expected texts can contain them. EventTime has milliseconds,
    /// which the notes texts show as ".123".
    /// </summary>
    private static readonly DateTime Now = new(2026, 3, 5, 14, 7, 9);
    private static readonly DateTime EventTime = new(2026, 3, 5, 14, 7, 9, 123);

    /// <summary>
    /// Each row gives a handler, its payload and the exact text expected. The rows show how values
    /// are rendered. BindingType 5 is given by name, but 57 has no name and appears as its number.
    /// The notes handler writes "set" when a comment and a time are given and "deleted" when they
    /// are not. The settings handler takes an empty byte array as its payload.
    /// </summary>
    public static TheoryData<Handler, object, string> Texts => new()
    {
        { new PlacardAddHandler(), new MqttPlacardAddedDto { TypeName = "Заземлено" }, "Установлен \"Заземлено\"" },
        {
            new PlacardEditHandler(), new MqttPlacardEditedDto { TypeName = "Заземлено", CreatedTime = Now, Index = 2, NewIndex = 2, Comment = "старый", NewComment = "" },
            $"Изменён \"Заземлено\", установленный {Now}, новый комментарий - \"\""
        },
        { new PortableGroundPermitHandler(), new MqttPermittedPortableGroundDto { EquipmentName = "ВЛ-10" }, "Разрешена установка ПЗ на \"ВЛ-10\"" },
        { new BindingChangeTypeHandler(), new MqttBindingWithNewTypeDto { BindingType = 5, NewBindingType = 57 }, "Изменен тип привязки с \"Осн. измерение\" на \"57\"" },
        { new DocumentCreateHandler(), new MqttDocumentDto { DocType = 3, Name = "Отчёт", Ownership = 3 }, "Добавлен новый Личный документ \"Отчёт\"" },
        {
            new TmEventNotesHandler(), new MqttTmEventNotesDto { Elix = new TmEventElix(7, 9), EventTime = EventTime, Comment = "осмотр", Time = new DateTime(2026, 3, 5, 15, 0, 30) },
            "Установлены заметки события от 05.03.2026 14:07:09.123, комментарий: \"осмотр\", время события: \"05.03.2026 15:00\""
        },
        { new TmEventNotesHandler(), new MqttTmEventNotesDto { Elix = new TmEventElix(7, 9), EventTime = EventTime }, "Удалены заметки события от 05.03.2026 14:07:09.123" },
        {
            new TmTagBlockEventsHandler(), new MqttTmTagBlockEvents { TagName = "В-1", EndBlockTime = new DateTime(2026, 3, 6, 8, 30, 45), Comment = "ремонт" },
            "Заблокированы тревоги и события для \"В-1\" до 06.03.2026 08:30 по причине \"ремонт\""
        },
        { new OperjRecordCommitHandler(), new MqttOperjRecordDto { CreatedTime = Now, Operator = "Иванов" }, "Зафиксирована запись оперативного журнала, созданная 05.03.2026 14:07:09 оператором \"Иванов\"" },
        { new UserEventMonitoringEditHandler(), Array.Empty<byte>(), "Изменены пользовательские настройки мониторинга событий" },
    };

    [Theory]
    [MemberData(nameof(Texts))]
    public void Handler_WritesTheTextOfItsMessage(Handler handler, object payload, string text)
    {
        // A byte[] payload is passed on as it is. Any other payload is serialized to JSON and
        // encoded as UTF-8, which is the form the handlers parse.
        var bytes = payload as byte[] ?? Encoding.UTF8.GetBytes(JsonSerializer.Serialize(payload));
        Assert.True(handler.TryHandle(bytes, "operator", Now));
        // Result is read only after TryHandle has returned true.
        Assert.Equal(text, handler.Result.Text);
    }

    /// <summary>
    /// The rows are an empty body, a JSON literal null and a cut-off object. None of them yields a
    /// DTO, so TryHandle must return false rather than throw.
    /// </summary>
    [Theory]
    [InlineData("")]
    [InlineData("null")]
    [InlineData("{\"TypeId\":")]
    public void BadPayload_IsSkipped(string payload)
        => Assert.False(new PlacardAddHandler().TryHandle(Encoding.UTF8.GetBytes(payload), "operator", Now));

    /// <summary>
    /// The payload is valid JSON with a comment but no Elix. The notes handler must skip it,
    /// because an event cannot be identified without its Elix.
    /// </summary>
    [Fact]
    public void EventNotesWithoutElix_AreSkipped()
        => Assert.False(new TmEventNotesHandler().TryHandle(Encoding.UTF8.GetBytes("{\"Comment\":\"x\"}"), "operator", Now));
}
