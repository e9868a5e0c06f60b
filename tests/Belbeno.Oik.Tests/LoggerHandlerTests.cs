using Xunit;
using System.Text;
using System.Text.Json;
using Belbeno.Oik.Logger.Handlers;
using Belbeno.Oik.Logger.Handlers.Audit;
using Belbeno.Oik.Logger.Handlers.Bindings;
using Belbeno.Oik.Logger.Handlers.Documents;
using Belbeno.Oik.Logger.Handlers.Events;
using Belbeno.Oik.Logger.Handlers.Messages;
using Belbeno.Oik.Logger.Handlers.Operj;
using Belbeno.Oik.Logger.Handlers.Placards;
using Belbeno.Oik.Logger.Handlers.Settings;
using Belbeno.Oik.Logger.Handlers.Tm;
using Belbeno.Oik.Logger.Util;
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Utils;

namespace Belbeno.Oik.Tests;

/// <summary>
/// The rules of the logger's handlers: texts, categories and states, plural forms, skipped messages.
/// </summary>
public class LoggerHandlerTests
{
    private static readonly DateTime Now = new(2026, 3, 5, 14, 7, 9);

    private static TmUserActionDto Handle(Handler handler, object payload)
    {
        var bytes = payload as byte[] ?? Encoding.UTF8.GetBytes(JsonSerializer.Serialize(payload));
        Assert.True(handler.TryHandle(bytes, "operator", Now));
        return handler.Result;
    }

    // Texts

    [Fact]
    public void Placards_NameOnlyWhatIsGivenOrChanged()
    {
        Assert.Equal("Установлен \"Заземлено\"",
            Handle(new PlacardAddHandler(), new MqttPlacardAddedDto { TypeName = "Заземлено" }).Text);
        Assert.Equal("Установлен \"Заземлено\" на \"Т1\", номер - \"2\", комментарий - \"бригада 3\"",
            Handle(new PlacardAddHandler(), new MqttPlacardAddedDto
                { TypeName = "Заземлено", EquipmentName = "Т1", Index = 2, Comment = "бригада 3" }).Text);

        var created = new DateTime(2026, 3, 1, 8, 0, 0);
        var edited = Handle(new PlacardEditHandler(), new MqttPlacardEditedDto
        {
            TypeId = 5, TypeName = "Заземлено", CreatedTime = created, Index = 2, NewIndex = 2,
            Comment = "старый", NewComment = "",
        });
        Assert.Equal($"Изменён \"Заземлено\", установленный {created}, новый комментарий - \"\"", edited.Text);
        Assert.Equal(5, edited.ExtraInt);

        Assert.Equal("Запрещена установка ПЗ",
            Handle(new PortableGroundForbidHandler(), new MqttPermittedPortableGroundDto()).Text);
        var equipmentId = Guid.NewGuid();
        var permitted = Handle(new PortableGroundPermitHandler(),
            new MqttPermittedPortableGroundDto { EquipmentId = equipmentId, EquipmentName = "ВЛ-10" });
        Assert.Equal("Разрешена установка ПЗ на \"ВЛ-10\"", permitted.Text);
        Assert.Equal(equipmentId, permitted.ExtraId);
    }

    [Fact]
    public void Bindings_DescribeTypesAndKeepEquipmentAndType()
    {
        var equipmentId = Guid.NewGuid();
        var removed = Handle(new BindingRemoveHandler(), new MqttBindingDto { BindingType = 4, EquipmentId = equipmentId });
        Assert.Equal("Удалена привязка \"Осн. сигнал\"", removed.Text);
        Assert.Equal(equipmentId, removed.ExtraId);
        Assert.Equal(4, removed.ExtraInt);

        var changed = Handle(new BindingChangeTypeHandler(), new MqttBindingWithNewTypeDto { BindingType = 5, NewBindingType = 57 });
        Assert.Equal("Изменен тип привязки с \"Осн. измерение\" на \"57\"", changed.Text);
        Assert.Equal(57, changed.ExtraInt);

        var fromModus = Handle(new BindingAddFromModusHandler(), new MqttBindingFromModusDto { DocName = "ПС Северная", SchemeId = 12 });
        Assert.Equal(GuidUtil.EncodeCimSubstation(12), fromModus.ExtraId);
        Assert.Equal(fromModus.ExtraId,
            Handle(new BindingRemoveBeforeAddFromModusHandler(), new MqttBindingFromModusDto { SchemeId = 12 }).ExtraId);
    }

    [Fact]
    public void Documents_NameOwnershipAndType()
    {
        var id = Guid.NewGuid();
        var created = Handle(new DocumentCreateHandler(), new MqttDocumentDto { Id = id, DocType = 3, Name = "Отчёт", Ownership = 3 });
        Assert.Equal("Добавлен новый Личный документ \"Отчёт\"", created.Text);
        Assert.Equal(id, created.ExtraId);
        Assert.Equal(3, created.ExtraInt);
        Assert.Equal("Документ \"А\" переименован, новое наименование - \"Б\"",
            Handle(new DocumentRenameHandler(), new MqttDocumentWithNewNameDto { Name = "А", NewName = "Б" }).Text);
        Assert.Equal("Документ \"А\" теперь ",
            Handle(new DocumentUpdateOwnershipHandler(), new MqttDocumentDto { Name = "А", Ownership = 0 }).Text);

        // the payload is not read: the type is always a scheme
        var allSchemes = Handle(new DocumentDeleteAllSchemesBeforeModusConvertHandler(), Array.Empty<byte>());
        Assert.Equal((int)DocumentType.Scheme, allSchemes.ExtraInt);
    }

    [Fact]
    public void Notes_SetOrClearedByCommentTimeAndTag()
    {
        var elix = new TmEventElix(7, 9);
        var eventTime = new DateTime(2026, 3, 5, 14, 7, 9, 123);
        var cleared = Handle(new TmEventNotesHandler(), new MqttTmEventNotesDto { Elix = elix, EventTime = eventTime, TagName = "Т1" });
        Assert.Equal("Удалены заметки события от 05.03.2026 14:07:09.123", cleared.Text);
        Assert.Equal(new Guid(elix.ToByteArray()), cleared.ExtraId);

        var set = Handle(new TmEventNotesHandler(), new MqttTmEventNotesDto
            { Elix = elix, EventTime = eventTime, Comment = "осмотр", Time = new DateTime(2026, 3, 5, 15, 0, 30) });
        Assert.Equal("Установлены заметки события от 05.03.2026 14:07:09.123, комментарий: \"осмотр\", время события: \"05.03.2026 15:00\"",
            set.Text);

        Assert.Equal("Удалены заметки пользовательского действия от 05.03.2026 14:07:09",
            Handle(new UserActionNotesHandler(), new MqttUserActionNotesDto { EventTime = eventTime }).Text);
    }

    [Fact]
    public void TagsMessagesJournalAndLogin()
    {
        var blocked = Handle(new TmTagBlockEventsHandler(), new MqttTmTagBlockEvents
            { TagFullTma = 0x1_0001_0203, TagName = "В-1", EndBlockTime = new DateTime(2026, 3, 6, 8, 30, 45) });
        Assert.Equal("Заблокированы тревоги и события для \"В-1\" до 06.03.2026 08:30", blocked.Text);
        Assert.Equal(0x1_0001_0203, blocked.Tma);
        Assert.EndsWith(" по причине \"ремонт\"", Handle(new TmTagBlockEventsHandler(),
            new MqttTmTagBlockEvents { TagName = "В-1", Comment = "ремонт" }).Text);

        var custom = Handle(new CustomMessageHandler(), new MqttCustomMessageDto { Importance = 2, Message = "Смена принята" });
        Assert.Equal("Смена принята", custom.Text);
        Assert.Equal(2, custom.Importance);

        Assert.Equal("Зафиксирована запись оперативного журнала, созданная 05.03.2026 14:07:09 оператором \"Иванов\"",
            Handle(new OperjRecordCommitHandler(), new MqttOperjRecordDto { CreatedTime = Now, Operator = "Иванов" }).Text);

        // an empty name in a login message keeps the name of the connection's user
        Assert.Equal("operator", Handle(new UserLoginHandler(), Array.Empty<byte>()).Username);
        Assert.Equal("admin", Handle(new UserLogoutHandler(), Encoding.UTF8.GetBytes("admin")).Username);
    }

    // Categories, states, topics

    public static TheoryData<Handler, MqttKnownTopic, TmUserActionCategory, string> Kinds => new()
    {
        { new UserLoginHandler(), MqttKnownTopic.AuthenticateSuccess, TmUserActionCategory.Audit, "Вход" },
        { new BindingEditHandler(), MqttKnownTopic.BindingChange, TmUserActionCategory.Binding, "Изменение" },
        { new DocumentDeleteHandler(), MqttKnownTopic.Document_Delete, TmUserActionCategory.Projects, "Удаление" },
        { new PlacardRemoveHandler(), MqttKnownTopic.Placard_Remove, TmUserActionCategory.Placards, "Снятие" },
        { new OperjRecordSupersedeHandler(), MqttKnownTopic.OperJournal_Supersede, TmUserActionCategory.OperativeJournal, "Замена" },
        { new GlobalClientSettingsEditHandler(), MqttKnownTopic.GlobalClientSettingsEdit, TmUserActionCategory.Settings, "" },
        { new TmTagSetBackdateHandler(), MqttKnownTopic.TmTagSetBackdate, TmUserActionCategory.Tag, "Ручн. с датой" },
        { new UserActionNotesHandler(), MqttKnownTopic.Events_UserActionNotes, TmUserActionCategory.EventsNotes, "Заметки" },
    };

    [Theory]
    [MemberData(nameof(Kinds))]
    public void EachKind_HasItsTopicCategoryAndState(Handler handler, MqttKnownTopic topic, TmUserActionCategory category, string state)
    {
        var result = Handle(handler, Encoding.UTF8.GetBytes("{}"));
        Assert.Equal(topic, handler.Action);
        Assert.Equal(topic, result.Action);
        Assert.Equal(category, result.Category);
        Assert.Equal(state, result.State);
        Assert.Equal(Now, result.Time);
        Assert.NotEqual(Guid.Empty, result.Id);
    }

    [Fact]
    public void SettingsHandlers_IgnoreThePayload()
    {
        Assert.Equal("Изменены пользовательские настройки АРМ",
            Handle(new UserClientSettingsEditHandler(), Encoding.UTF8.GetBytes("не JSON")).Text);
        Assert.Equal("Изменены пользовательские настройки мониторинга событий",
            Handle(new UserEventMonitoringEditHandler(), Array.Empty<byte>()).Text);
    }

    // Plural forms

    [Theory]
    [InlineData(1, "файл")]
    [InlineData(21, "файл")]
    [InlineData(3, "файла")]
    [InlineData(104, "файла")]
    [InlineData(11, "файлов")]
    [InlineData(112, "файлов")]
    [InlineData(25, "файлов")]
    [InlineData(0, "файлов")]
    public void Declension_FollowsTheLastDigitsOfTheNumber(int number, string expected)
        => Assert.Equal(expected, PluralUtil.GetDeclension(number, "файл", "файла", "файлов"));

    // Skipped messages

    [Theory]
    [InlineData("")]
    [InlineData("null")]
    [InlineData("{\"TypeId\":")]
    [InlineData("{\"TypeId\":\"два\"}")]
    public void BadPayload_IsSkipped(string payload)
        => Assert.False(new PlacardAddHandler().TryHandle(Encoding.UTF8.GetBytes(payload), "operator", Now));

    [Fact]
    public void EventNotesWithoutElix_AreSkipped()
        => Assert.False(new TmEventNotesHandler().TryHandle(Encoding.UTF8.GetBytes("{\"Comment\":\"x\"}"), "operator", Now));
}
