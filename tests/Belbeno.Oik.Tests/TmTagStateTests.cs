/*
 * Checks the analog value text with unit and precision, and that a user's access check asks for
 * every requested rights bit.
 */
using Belbeno.Oik.Tm.Interfaces;
using Xunit;

namespace Belbeno.Oik.Tests;

public class TmTagStateTests
{
  [Fact]
  public void AnalogValueStringsUseUnitAndPrecision()
  {
    var analog = new TmAnalog(1, 2, 3) { Unit = "кВ", Precision = 2, Value = 110.456f, IsInit = true };
    // 110.456 with Precision 2 rounds to 110.46, followed by a space and the unit.
    Assert.Equal("110.46 кВ", analog.ValueWithUnitString);
  }

  [Fact]
  public void UserRightsNeedEveryAskedBit()
  {
    var user = new TmUserInfo(1, "op", "", 0, "1");
    Assert.True(user.HasAccess(TmUserPermissions.Telecontrol));
    // Adding a bit the user lacks turns the result false, even though Telecontrol alone is
    // granted.
    Assert.False(user.HasAccess(TmUserPermissions.Telecontrol | TmUserPermissions.TelecontrolBypassScripts));
  }
}
