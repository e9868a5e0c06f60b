using Belbeno.Oik.Tm.Interfaces;
using Xunit;

namespace Belbeno.Oik.Tests;

public class TmTagStateTests
{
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
  public void UserRightsNeedEveryAskedBit()
  {
    var user = new TmUserInfo(1, "op", "", 0, "1");
    Assert.True(user.HasAccess(TmUserPermissions.Telecontrol));
    Assert.False(user.HasAccess(TmUserPermissions.Telecontrol | TmUserPermissions.TelecontrolBypassScripts));
  }
}
