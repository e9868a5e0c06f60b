/*
 * Tests OikDataApi calls against the TmServer fixture. They cover reading tags with properties,
 * setting and acknowledging values, the rights of different users, events and their
 * acknowledgment, setpoints, backdated values, named sets, accums, tech objects, flags and
 * teleregulation. Each test opens one connection per user with Api, which the other test classes
 * of the collection reuse. The names, units and thresholds checked are those the fixture's server
 * holds for addresses on 1:2 and 1:4. Users operator, viewer and admin hold different rights,
 * which several tests rely on.
 */
using Xunit;
using Belbeno.Oik.Tm.Api;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Tests;

/// <summary>
/// The data API as the clients call it, against the TM server stand-in.
/// </summary>
[Collection("TmServer")]
public class TmDataApiValuesTests(TmServerFixture server)
{
    /// <summary>
    /// The data API of a user's connection, wired as a program's infrastructure wires it.
    /// </summary>
    internal static OikDataApi Api(string user, string password)
    {
        // Credentials are set before Connect, which opens the connection as that user. The api's
        // TmCallback is passed so that server notices reach its events, and the SQL factory serves
        // the calls that read the database.
        var api = new OikDataApi();
        Tms.SetUserCredentials(user, password);
        api.SetCid(Tms.Connect(".", "TMS", "Tests", api.TmCallback));
        api.SetCreateOikSqlConnection(new OikSqlApi().CreateConnection);
        return api;
    }

    [Fact]
    public async Task StatusAndAnalog_AreReadWithPropertiesAndValues()
    {
        var api = Api("operator", "op");
        Assert.True(await api.SetStatus(1, 2, 3, 1, PreferApi.No));
        Assert.True(await api.SetAnalog(1, 2, 4, 12.25f, PreferApi.No));

        var status = new TmStatus(1, 2, 3);
        var analog = new TmAnalog(1, 2, 4);
        // One call fills the name, class data and value of both tags.
        await api.UpdateTagsPropertiesAndClassData([status, analog]);

        Assert.Equal("Выключатель В-1", status.Name);
        Assert.True(status.IsOn);
        Assert.True(status.HasTelecontrol);
        Assert.Equal("Ia", analog.Name);
        // The unit string shows three decimals, so 12.25 prints as 12.250 with the unit.
        Assert.Equal("12.250 А", analog.ValueWithUnitString);
        Assert.Equal(1, await api.GetStatus(1, 2, 3));
        Assert.Equal("КП 2", await api.GetRtuName(1, 2));
    }

    [Fact]
    public async Task StatusChange_IsUnackedUntilAcked_AndOthersHearOfIt()
    {
        var api = Api("operator", "op");
        var listener = Api("viewer", "v");
        var acked = new TaskCompletionSource();
        listener.TmEventsAcked += (_, _) => acked.TrySetResult();
        var status = new TmStatus(1, 2, 3);
        await api.UpdateStatus(status);
        // Flips the current state, whatever it was, so a change happens and leaves the status
        // unacknowledged.
        Assert.True(await api.SetStatus(1, 2, 3, status.IsOn ? 0 : 1));
        await api.UpdateStatus(status);
        Assert.True(status.IsUnacked);

        // An acknowledgment from the viewer leaves the status unacknowledged; the operator's below
        // clears it.
        await listener.AckStatus(status);
        await api.UpdateStatus(status);
        Assert.True(status.IsUnacked);

        await api.AckStatus(status);
        await listener.UpdateStatus(status);
        Assert.False(status.IsUnacked);
        // The listener's TmEventsAcked must fire within 5 s; otherwise WhenAny returns the delay
        // and the assertion fails.
        Assert.Same(acked.Task, await Task.WhenAny(acked.Task, Task.Delay(5000)));
    }

    [Fact]
    public async Task Commands_WithoutTheRight_AreRefused()
    {
        var viewer = Api("viewer", "v");
        var status = new TmStatus(1, 2, 3);
        await viewer.UpdateStatus(status);

        // The viewer's telecontrol fails, its manual switch returns false and the status stays
        // unchanged on the server.
        Assert.Equal(TmTelecontrolResult.Failure, await viewer.TelecontrolExplicitly(status, status.IsOn ? 0 : 1, PreferApi.No));
        Assert.False(await viewer.SwitchStatusManually(status));
        Assert.Equal(status.Status, await viewer.GetStatus(1, 2, 3));

        // teleregulation is offered only on an analog the server gives it to
        TmAnalog[] analogs = [new(1, 2, 4), new(1, 2, 6)];
        await viewer.UpdateTagsPropertiesAndClassData(analogs);
        Assert.Equal((false, TmTeleregulation.Value), (analogs[0].HasTeleregulation, analogs[1].Teleregulation));
    }

    [Fact]
    public async Task NewEvents_AreReadFromThePosition_AndAckedEventsAreMarked()
    {
        var api = Api("operator", "op");
        // The events position is read before the change, so only the events after it come back.
        var elix = await api.GetCurrentEventsElix();
        Assert.True(await api.SetAnalog(1, 2, 4, 55.5f));

        var (events, newElix) = await api.GetCurrentEvents(elix);
        var ev = Assert.Single(events);
        Assert.Equal("55.5 А", ev.StateString);
        // The returned position is greater than the old one.
        Assert.Equal(1, newElix.CompareTo(elix));
        Assert.False(ev.IsAcked);

        // A copy with only the id set: UpdateAckedEventsIfAny fills its acknowledged flag and the
        // acknowledging user.
        var copy = new TmEvent { Elix = ev.Elix };
        Assert.True(await api.AckEvent(ev));
        await api.UpdateAckedEventsIfAny([copy]);
        Assert.True(copy.IsAcked);
        Assert.Equal("operator", copy.AckUser);
    }

    [Fact]
    public async Task Setpoint_IsReadWithItsStateAndAnalog_AndKeepsOnlyTheThresholdTheServerTook()
    {
        var api = Api("operator", "op");
        // Analog 1:2:4 holds one setpoint with a threshold of 1000, inactive at the start.
        var alarm = (TmAlarmValue)Assert.Single(await api.GetAnalogAlarms(new TmAnalog(1, 2, 4)));
        Assert.Equal((1000f, "Больше", false, "Неактивна"), (alarm.CompareValue, alarm.ThresholdName, alarm.IsActive, alarm.StateName));
        var elix = await api.GetCurrentEventsElix();

        // 1500 exceeds the threshold: the setpoint becomes active and a critical Alarm event
        // follows.
        Assert.True(await api.SetAnalog(1, 2, 4, 1500f));
        var present = (TmAlarmValue)Assert.Single(await api.GetPresentAlarms());
        Assert.Equal((new TmAddr(TmType.Analog, 1, 2, 4), true, "Активна"), (present.TmAnalog.TmAddr, present.IsActive, present.StateName));
        var ev = (await api.GetCurrentEvents(elix)).events.Single(e => e.Type == TmEventTypes.Alarm);
        Assert.Equal("Перегрузка", ev.Text);
        Assert.Equal(TmEvent.ImportanceCritical, ev.Importance);

        // The viewer's change is refused and the object keeps 1000; the operator's is accepted and
        // the object takes 2000.
        Assert.False(await Api("viewer", "v").SetAlarmValue(alarm, 2000f));
        Assert.Equal(1000f, alarm.CompareValue);
        Assert.True(await api.SetAlarmValue(alarm, 2000f));
        Assert.Equal(2000f, alarm.CompareValue);
        // Puts back the threshold and a value below it, so the setpoint is inactive again.
        Assert.True(await api.SetAlarmValue(alarm, 1000f));
        Assert.True(await api.SetAnalog(1, 2, 4, 10.5f));
    }

    [Fact]
    public async Task BackdatedValue_IsInTheHistory_AndTheCurrentValueStays()
    {
        var api = Api("operator", "op");
        var analog = new TmAnalog(1, 2, 4);
        await api.UpdateAnalog(analog);
        var time = DateTime.Now.AddMinutes(-10);

        // A manual value 10 minutes in the past: the retro read one second after that time finds
        // 3.5 marked manual, while a current read still gives the earlier value.
        Assert.True(await api.SetAnalogBackdateManually(analog, 3.5f, time));

        var past = new TmAnalog(1, 2, 4);
        await api.UpdateAnalogsFromRetro([past], time.AddSeconds(1));
        Assert.Equal(3.5f, past.Value);
        Assert.True(past.IsManuallySet);
        var now = new TmAnalog(1, 2, 4);
        await api.UpdateAnalog(now);
        Assert.Equal(analog.Value, now.Value);
    }

    [Fact]
    public async Task NamedSet_GivesAllValues_ThenOnlyTheChanged()
    {
        var api = Api("operator", "op");
        // 1:2:99 is in the set, but only 1:2:4 comes back in the values.
        await api.CreateTmTagNamedSet("set1", TmType.Analog, [new TmAnalog(1, 2, 4), new TmAnalog(1, 2, 99)]);

        var all = await api.GetTmAnalogNamedSetAllValues("set1");
        Assert.Equal(new TmAddr(1, 2, 4).ToTma(), Assert.Single(all).Tma);
        // Right after all values are read, no update is pending.
        Assert.Empty(await api.GetTmAnalogNamedSetUpdatedValues("set1"));

        // Raising the value by one yields exactly that one update.
        await api.SetAnalog(1, 2, 4, all.First().Value + 1);
        Assert.Equal(all.First().Value + 1, Assert.Single(await api.GetTmAnalogNamedSetUpdatedValues("set1")).Value);

        await api.DeleteTmTagNamedSet("set1", TmType.Analog);
        // After deletion, the set gives no values.
        Assert.Empty(await api.GetTmAnalogNamedSetAllValues("set1"));
    }

    [Fact]
    public async Task Accums_AreReadInTheTree_AndByAddress()
    {
        var api = Api("viewer", "v");

        // Address 1:2 holds one accum in the tree, read with its name and value.
        var tree = Assert.Single(await api.GetTmTreeAccums(1, 2));
        var accum = new TmAccum(1, 2, 5);
        await api.UpdateTagPropertiesAndClassData(accum);
        await api.UpdateAccums([accum]);

        Assert.Equal("Энергия", tree.Name);
        Assert.Equal(1250f, tree.Value);
        Assert.Equal("1250.000 кВт·ч", accum.ValueWithUnitString);
    }

    [Fact]
    public async Task TechObjects_AreReadWithTheirProperties_AndTheTagsBoundToThem()
    {
        var api = Api("viewer", "v");
        // 1:4:7 is known to the server and gets its name and properties; 1:4:8 is not and stays
        // uninitialised.
        Assert.True(TmTechObject.TryParse("1:4:7", out var cell));
        var missing = new TmTechObject(1, 4, 8);
        // The binding ties status 1:2:3 to the cell, and its tag gets properties like any other.
        var binding = new TmTechObjectBinding(TmTechObjectBindingMode.TechnicalParam, new TmStatus(1, 2, 3), cell);

        await api.UpdateTechObjects([cell, missing]);
        await api.UpdateTagsPropertiesAndClassData([binding.TmTag]);

        Assert.Equal("Ячейка В-1", cell.Name);
        Assert.Equal("10 кВ", cell.Properties["Напряжение"]);
        Assert.False(missing.IsInit);
        Assert.Equal("Выключатель В-1", binding.TmTag.Name);
    }

    [Fact]
    public async Task Flag_IsSetAndCleared_ByAUserWithTheRight()
    {
        var admin = Api("admin", "adm");
        var viewer = Api("viewer", "v");
        var analog = new TmAnalog(1, 2, 4);
        var read = new TmAnalog(1, 2, 4);

        // The admin sets the flag, and the viewer's connection reads it back set, then cleared.
        await admin.SetTagFlags(analog, TmFlags.ManuallyBlocked);
        await viewer.UpdateAnalog(read);
        Assert.True(read.IsManuallyBlocked);

        await admin.ClearTagFlags(analog, TmFlags.ManuallyBlocked);
        await viewer.UpdateAnalog(read);
        Assert.False(read.IsManuallyBlocked);
    }

    [Fact]
    public async Task Teleregulation_StepsOrSetsTheValue()
    {
        var api = Api("operator", "op");
        var analog = new TmAnalog(1, 2, 6);
        await api.UpdateAnalog(analog);
        var read = new TmAnalog(1, 2, 6);

        // A step up raises the value by one; TeleregulateByValue then sets it to 5.
        Assert.Equal(TmTelecontrolResult.ControlSuccess, await api.TeleregulateByStepUp(analog, PreferApi.No));
        await api.UpdateAnalog(read);
        Assert.Equal(analog.Value + 1, read.Value);

        Assert.Equal(TmTelecontrolResult.ControlSuccess, await api.TeleregulateByValue(analog, 5, PreferApi.No));
        await api.UpdateAnalog(read);
        Assert.Equal(5f, read.Value);
    }
}
