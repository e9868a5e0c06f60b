using System.Collections.Generic;
using Belbeno.Oik.Tm.Interfaces;
using Xunit;

namespace Belbeno.Oik.Tests;

public class TmTagStateTests
{
  [Fact]
  public void StatusStatesComeFromValueAndFlags()
  {
    var status = new TmStatus(1, 2, 3) { Status = 1, NormalStatus = 0 };
    Assert.True(status.IsOn);
    Assert.False(status.IsOff);
    Assert.True(status.IsNormalStatusOff);

    status.Flags = TmFlags.Unreliable | TmFlags.ManuallyBlocked | TmFlags.Unacked;
    Assert.True(status.IsUnreliable);
    Assert.True(status.IsManuallyBlocked);
    Assert.True(status.IsUnacked);
    Assert.False(status.IsInvalid);
    Assert.False(status.IsManuallySet);

    status.S2Flags = TmS2Flags.Break;
    Assert.True(status.IsBreak);
    Assert.Equal(status.CaptionBreak, status.StatusCaption);
  }

  [Fact]
  public void OldAndNewFlagNamesAreOneFlag()
  {
    Assert.Equal(TmFlags.Unreliable, TmFlags.Unrel);
    Assert.Equal(TmFlags.ManuallyBlocked, TmFlags.ManualBlock);
    Assert.Equal(TmType.Status, TmType.TS);
    Assert.Equal(TmType.Analog, TmType.TI);
    Assert.Equal(TmType.Accum, TmType.TII);
  }

  [Fact]
  public void FlagChangeRaisesTheDerivedStates()
  {
    var status = new TmStatus(1, 2, 3);
    var changed = new List<string>();
    status.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

    status.Flags = TmFlags.Invalid;

    Assert.Contains(nameof(TmStatus.Flags), changed);
    Assert.Contains(nameof(TmStatus.IsInvalid), changed);
    Assert.Contains(nameof(TmStatus.IsUnreliable), changed);
  }

  [Fact]
  public void AnalogValueStringsUseUnitAndPrecision()
  {
    var analog = new TmAnalog(1, 2, 3) { Unit = "кВ", Precision = 2 };
    Assert.Equal("???", analog.ValueString);

    analog.Value = 110.456f;
    analog.IsInit = true;
    Assert.Equal("110.46", analog.ValueString);
    Assert.Equal("110.46 кВ", analog.ValueWithUnitString);
    Assert.Equal("110.5", analog.ValueStringWithPrecision(1));
    Assert.Equal("7.00 кВ", analog.FakeValueWithUnitString(7));
  }

  [Fact]
  public void AnalogAlarmLevelsComeFromFlags()
  {
    var analog = new TmAnalog(1, 2, 3) { Flags = TmFlags.LevelD };
    Assert.True(analog.IsAlarmLevel4);
    Assert.False(analog.IsAlarmLevel3);
  }

  [Fact]
  public void CreateMakesTheTagOfTheAddressType()
  {
    Assert.IsType<TmStatus>(TmTag.Create(new TmAddr(TmType.Status, 1, 1, 1)));
    Assert.IsType<TmAnalog>(TmTag.Create(new TmAddr(TmType.Analog, 1, 1, 1)));
    Assert.IsType<TmAccum>(TmTag.Create(new TmAddr(TmType.Accum, 1, 1, 1)));
    Assert.Null(TmTag.Create(new TmAddr(TmType.Unknown, 1, 1, 1)));
  }

  [Fact]
  public void UserRightsNeedEveryAskedBit()
  {
    var user = new TmUserInfo(1, "op", "", 0, "1");
    Assert.True(user.HasAccess(TmUserPermissions.Telecontrol));
    Assert.False(user.HasAccess(TmUserPermissions.Telecontrol | TmUserPermissions.TelecontrolBypassScripts));
  }
}
