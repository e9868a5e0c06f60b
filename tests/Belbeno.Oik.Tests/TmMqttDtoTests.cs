/*
 * Sends each DTO through one JSON library and reads it through the other, in the direction the
 * services and the client use. The tests cover payload compression, enum values that must compare
 * equal across both sides, and the mapping from a log DTO to a TmUserAction.
 */
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Utils;
using Xunit;

namespace Belbeno.Oik.Tests;

/// <summary>
/// Services write payloads with System.Text.Json, the desktop client reads them with Newtonsoft;
/// both must agree on names and numbers.
/// </summary>
public class TmMqttDtoTests
{
    [Fact]
    public void TopologyChangeFromServiceReadsInClientAfterCompression()
    {
        // Scheme 40 holds the two elements under test, and scheme 41 the filler ones.
        var id1 = GuidUtil.EncodeCimEquipment(40, 7);
        var id2 = GuidUtil.EncodeCimEquipment(40, 8);
        var sent = new MqttTopologyChangeSomeDto();
        // Fifty filler entries make the JSON long enough for CompressWhenEfficient to compress it;
        // with the two real ones the map holds 52 entries.
        for (var i = 0; i < 50; i++)
        {
            sent.Items[GuidUtil.EncodeCimEquipment(41, i)] = CimTopologyStatus.None;
        }
        sent.Items[id1] = CimTopologyStatus.VoltageOn | CimTopologyStatus.GroundOn;
        sent.Items[id2] = CimTopologyStatus.GroundOn;

        var payload = System.Text.Json.JsonSerializer.Serialize(sent).CompressWhenEfficient();
        // A raw JSON object would begin with '{', so a first byte of 0x1F shows the payload went
        // out compressed.
        Assert.Equal(0x1F, payload[0]);

        // GetRawOrDecompressedString accepts either form, so the reader need not know whether
        // compression happened.
        var read = Newtonsoft.Json.JsonConvert.DeserializeObject<MqttTopologyChangeSomeDto>(payload.GetRawOrDecompressedString());
        Assert.Equal(52, read.Items.Count);
        // The reader compares with Energized | Grounded, so those names must compare equal to
        // VoltageOn | GroundOn once the flags travel as numbers.
        Assert.Equal(CimTopologyStatus.Energized | CimTopologyStatus.Grounded, read.Items[id1]);
        Assert.Equal(CimTopologyStatus.Grounded, read.Items[id2]);
    }

    [Fact]
    public void ShortPayloadStaysRawText()
    {
        // "{}" is too short to gain from compression and stays its plain UTF-8 bytes; an empty
        // array reads as an empty string.
        var payload = "{}".CompressWhenEfficient();
        Assert.Equal("{}"u8.ToArray(), payload);
        Assert.Equal("{}", payload.GetRawOrDecompressedString());
        Assert.Equal(string.Empty, Array.Empty<byte>().GetRawOrDecompressedString());
    }

    [Fact]
    public void TraceRequestFromClientReadsInService()
    {
        var sent = new MqttTopologyTraceRequestDto { EquipmentId = Guid.NewGuid(), Type = TmTopologyTraceType.GroundSource };
        var json = Newtonsoft.Json.JsonConvert.SerializeObject(sent);

        // The request goes out from Newtonsoft and is read by System.Text.Json, the reverse of the
        // topology change above.
        var read = System.Text.Json.JsonSerializer.Deserialize<MqttTopologyTraceRequestDto>(json);
        Assert.Equal(sent.EquipmentId, read.EquipmentId);
        // GroundSource is sent, yet the value read compares equal to ByCommonTm.
        Assert.Equal(TmTopologyTraceType.ByCommonTm, read.Type);
    }

    [Fact]
    public void LogItemFromLoggerReadsInClient()
    {
        var item = new TmUserActionDto
        {
            Id = Guid.NewGuid(), Time = new DateTime(2024, 3, 5, 14, 7, 9, 123), Username = "oper",
            Action = MqttKnownTopic.PlacardAdd, Category = TmUserActionCategory.Placard, State = "Добавление",
            Text = "Установлен \"Заземлено\"", Importance = 2, ExtraId = Guid.NewGuid(), ExtraInt = 3,
            Tma = new TmAddr(TmType.Status, 12, 3, 45).ToFullTma()
        };
        // The DTO is mapped to its MQTT form before serializing; the client side rebuilds a
        // TmUserAction from that form.
        var json = System.Text.Json.JsonSerializer.Serialize(item.MapToMqttDto());

        var read = TmUserAction.CreateFromMqttDto(Newtonsoft.Json.JsonConvert.DeserializeObject<MqttUserActionLogDto>(json));
        Assert.Equal(item.Id, read.Id);
        Assert.Equal(item.Time, read.Time);
        // The action and the category are read back under other enum names (PlacardAdded,
        // Placards) that compare equal to the ones sent.
        Assert.Equal(MqttKnownTopic.PlacardAdded, read.Action);
        Assert.Equal(TmUserActionCategory.Placards, read.Category);
        Assert.Equal(item.Text, read.Text);
        Assert.Equal(item.ExtraId, read.ExtraId);
        // The full TMA carries the status address, which comes back printed as "#TC12:3:45"; the
        // type string is the category's text.
        Assert.True(read.HasTmStatus);
        Assert.Equal("#TC12:3:45", read.TmAddrString);
        Assert.Equal("Плакаты", read.TypeString);
        Assert.False(read.IsAcked);
    }

    [Fact]
    public void EventNotesFromClientReadInLoggerKeepTheElix()
    {
        // Elix is built from two 64-bit parts, and the event time keeps milliseconds, so the round
        // trip checks both survive exactly.
        var sent = new MqttTmEventNotesDto
        {
            Elix = new TmEventElix(0x0102030405060708, 0x1112131415161718), EventTime = new DateTime(2024, 3, 5, 14, 7, 9, 123),
            Comment = "проверка", TagId = Guid.NewGuid(), TagName = "Ремонт"
        };
        var json = Newtonsoft.Json.JsonConvert.SerializeObject(sent);

        var read = System.Text.Json.JsonSerializer.Deserialize<MqttTmEventNotesDto>(json);
        Assert.Equal(sent.Elix, read.Elix);
        Assert.Equal(sent.TagId, read.TagId);
        Assert.Equal(sent.EventTime, read.EventTime);
    }
}
