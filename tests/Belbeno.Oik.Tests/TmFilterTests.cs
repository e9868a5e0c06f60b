/*
 * Exercises the event and tag filters by building a filter, adding one criterion at a time and
 * checking IsConform against events and statuses made to fall inside or outside it. The Event
 * helper fixes every field a test does not vary, and its default address falls in channel 1, RTU
 * 2. TmFilterSavingTests serializes an event filter with Newtonsoft and checks that its type,
 * address and channel/RTU criteria still match after reading back.
 */
using System;
using System.Collections.Generic;
using Belbeno.Oik.Tm.Interfaces;
using Xunit;

namespace Belbeno.Oik.Tests;

public class TmFilterTests
{
  /// <summary>
  /// The defaults put every event at channel 1, RTU 2, point 3 with class 0, so a criterion on any
  /// other field decides the result by itself.
  /// </summary>
  private static TmEvent Event(TmEventTypes type, int importance, string tmAddr = "#TC1:2:3", int classId = 0) =>
    new() { Type = type, Importance = importance, TmAddrString = tmAddr, TmClassId = classId };

  [Fact]
  public void EmptyEventFilterTakesEverything()
  {
    Assert.True(new TmEventFilter().IsConform(Event(TmEventTypes.Alarm, 3)));
  }

  [Fact]
  public void EventFilterMatchesTypeAndImportance()
  {
    // Importances is a flag set: an event of importance 2 conforms, while importance 0 falls
    // outside Imp2 | Imp3 even though its type matches.
    var filter = new TmEventFilter { Types = TmEventTypes.StatusChange, Importances = TmEventImportances.Imp2 | TmEventImportances.Imp3 };
    Assert.True(filter.IsConform(Event(TmEventTypes.StatusChange, 2)));
    Assert.False(filter.IsConform(Event(TmEventTypes.Alarm, 2)));
    Assert.False(filter.IsConform(Event(TmEventTypes.StatusChange, 0)));
  }

  [Fact]
  public void EventFilterMatchesChannelRtuAndAddress()
  {
    var filter = new TmEventFilter();
    // Channel 1 maps to the RTU set {2}, so "#TC1:2:9" passes and "#TC1:3:9" fails on its RTU.
    filter.EnsureChannelAndRtuCollection().Add(1, new HashSet<int> { 2 });
    Assert.True(filter.IsConform(Event(TmEventTypes.StatusChange, 0, "#TC1:2:9")));
    Assert.False(filter.IsConform(Event(TmEventTypes.StatusChange, 0, "#TC1:3:9")));

    // A null RTU set for a channel accepts every RTU of that channel, so RTU 3 passes again.
    filter.ChannelAndRtuCollection[1] = null;
    Assert.True(filter.IsConform(Event(TmEventTypes.StatusChange, 0, "#TC1:3:9")));

    // With an explicit address listed, point 9 of that RTU passes and point 8 of the same RTU
    // fails, and the filter now reports itself as advanced.
    filter.AddTmAddr(new TmAddr(TmType.Status, 1, 3, 9));
    Assert.True(filter.IsConform(Event(TmEventTypes.StatusChange, 0, "#TC1:3:9")));
    Assert.False(filter.IsConform(Event(TmEventTypes.StatusChange, 0, "#TC1:3:8")));
    Assert.True(filter.IsAdvanced);
  }

  [Fact]
  public void EventFilterMatchesStatusClassAndCategory()
  {
    var filter = new TmEventFilter();
    // A filter with no class list accepts any class, here 7.
    Assert.True(filter.IsConformTmStatusClassId(7));
    filter.EnsureTmStatusClassIdList().Add(7);
    Assert.True(filter.IsConform(Event(TmEventTypes.StatusChange, 0, classId: 7)));
    Assert.False(filter.IsConform(Event(TmEventTypes.StatusChange, 0, classId: 8)));
    Assert.False(filter.IsConformTmStatusClassId(8));

    // Categories is added to directly, without an Ensure call, and then accepts only the listed
    // category among the two checked.
    filter.Categories.Add(TmUserActionCategory.Placards);
    Assert.True(filter.IsConformCategory(TmUserActionCategory.Placards));
    Assert.False(filter.IsConformCategory(TmUserActionCategory.Settings));
  }

  [Fact]
  public void SourceSplitsEventsFromUserActions()
  {
    // A source of UserActions rejects a TmEvent whatever its type, and accepts a TmUserAction.
    var filter = new TmEventFilter { Source = TmEventSource.UserActions };
    Assert.False(filter.IsConform(Event(TmEventTypes.StatusChange, 0)));
    Assert.True(filter.IsConform(new TmUserAction { Category = TmUserActionCategory.Placards }));
  }

  [Fact]
  public void TagFilterMatchesFlagsClassesAndChangeTime()
  {
    var now = new DateTime(2024, 1, 1, 12, 0, 0);
    // The status carries the blocked flag and class 5, and changed 10 minutes before the reference
    // time now.
    var status = new TmStatus(1, 2, 3) { Flags = TmFlags.ManuallyBlocked, ClassId = 5, ChangeTime = now.AddMinutes(-10) };

    var filter = TmStatusFilter.Create();
    Assert.True(TmTagFilter.IsNullOrEmpty(filter));
    // The Add methods return the filter, so criteria chain; a change 10 minutes old is later than
    // 60 minutes back, so all three criteria hold.
    filter.AddFlags(new[] { TmFlags.ManuallyBlocked }).AddClassIdList(new[] { 5 }).AddChangeTime(TmTagFilterTimeOption.IsLaterThan, 60);
    Assert.False(TmTagFilter.IsNullOrEmpty(filter));
    Assert.True(filter.IsConform(status, null, now));

    // With IsEarlierThan 60 added, the same 10-minute-old change no longer conforms.
    filter.AddChangeTime(TmTagFilterTimeOption.IsEarlierThan, 60);
    Assert.False(filter.IsConform(status, null, now));

    // This status has class 5 but not the ManuallyBlocked flag the filter asks for.
    var unflagged = new TmStatus(1, 2, 4) { ClassId = 5, ChangeTime = now.AddMinutes(-90) };
    Assert.False(filter.IsConform(unflagged, null, now));
  }

  [Fact]
  public void StatusFilterMatchesS2State()
  {
    // GetS2Status returns the value passed to AddS2Status; a status with the Break S2 flag
    // conforms, a status without S2 flags does not.
    var filter = TmStatusFilter.Create().AddS2Status(0);
    Assert.Equal(0, filter.GetS2Status());
    Assert.True(filter.IsConform(new TmStatus(1, 1, 1) { S2Flags = TmS2Flags.Break }, null, DateTime.Now));
    Assert.False(filter.IsConform(new TmStatus(1, 1, 1), null, DateTime.Now));
  }
}

public class TmFilterSavingTests
{
  [Fact]
  public void SavedEventFilterReadsBack()
  {
    // The constructor takes the start and end of the period.
    var filter = new TmEventFilter(new DateTime(2024, 1, 1), new DateTime(2024, 1, 2)) { Types = TmEventTypes.Alarm };
    filter.AddTmAddr(new TmAddr(TmType.Status, 1, 2, 3));
    filter.EnsureChannelAndRtuCollection().Add(4, new HashSet<int> { 5 });

    // The round trip goes through Newtonsoft in both directions.
    var json = Newtonsoft.Json.JsonConvert.SerializeObject(filter);
    var back = Newtonsoft.Json.JsonConvert.DeserializeObject<TmEventFilter>(json);

    Assert.Equal(TmEventTypes.Alarm, back.Types);
    Assert.Equal(new TmAddr(TmType.Status, 1, 2, 3), Assert.Single(back.TmAddrList));
    // RTU 5 of channel 4 still conforms after reading back, and RTU 6 does not, so the RTU set
    // survives and not just the channel key.
    Assert.True(back.IsConformChannelAndRtu(4, 5));
    Assert.False(back.IsConformChannelAndRtu(4, 6));
  }
}
