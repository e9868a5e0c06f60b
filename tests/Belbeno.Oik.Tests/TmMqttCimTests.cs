/*
 * Checks how equipment and substations are turned into CIM GUIDs and read back through GuidUtil,
 * how a Tob address string parses, and how a Tob turns topology status flags into a state. The
 * asserts show that an equipment GUID keeps the scheme and object but not the type, and that the
 * two GUID kinds never decode as each other.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Utils;
using Xunit;

namespace Belbeno.Oik.Tests;

public class TmMqttCimTests
{
    [Fact]
    public void EquipmentGuidDecodesBackAndIsNotASubstation()
    {
        var tob = new Tob(40, 12, 1057);

        // Decoding gives back scheme 40 and object 1057; the middle number 12 is not returned.
        Assert.True(GuidUtil.TryDecodeCimEquipment(tob.CimGuid, out var scheme, out var obj));
        Assert.Equal(40u, scheme);
        Assert.Equal(1057, obj);
        Assert.False(GuidUtil.TryDecodeCimSubstation(tob.CimGuid, out _));
        // the type is not part of the id: two elements of one object are one equipment
        Assert.Equal(tob.CimGuid, new Tob(40, 13, 1057).CimGuid);
    }

    [Fact]
    public void SubstationGuidDecodesBack()
    {
        var id = GuidUtil.EncodeCimSubstation(40);
        Assert.True(GuidUtil.TryDecodeCimSubstation(id, out var scheme));
        Assert.Equal(40u, scheme);
        Assert.False(GuidUtil.TryDecodeCimEquipment(id, out _, out _));
        // A random GUID is rejected as equipment too.
        Assert.False(GuidUtil.TryDecodeCimEquipment(Guid.NewGuid(), out _, out _));
    }

    /// <summary>
    /// Only the three-part "scheme:type:object" form parses; two parts or null give false.
    /// </summary>
    [Theory]
    [InlineData("40:12:1057", true)]
    [InlineData("40:12", false)]
    [InlineData(null, false)]
    public void TobAddressParsesOnlyInItsOwnForm(string text, bool ok)
    {
        Assert.Equal(ok, Tob.TryParse(text, out var tob));
        if (ok)
        {
            Assert.Equal("40:12:1057", tob.ToAddrString());
            Assert.True(tob.IsAddrEqual(40, 12, 1057));
        }
    }

    [Fact]
    public void TobTopologyStateComesWithFirstStatusAndGroundWins()
    {
        // IsInit stays false until the first topology status arrives, and each change raises
        // PropertyChanged with the property's name.
        var tob = new Tob(40, 12, 1057);
        var changed = new List<string>();
        tob.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        Assert.False(tob.IsInit);

        // Voltage and ground together give IsGrounded, so ground takes precedence over voltage.
        tob.UpdateTopologyStatus(CimTopologyStatus.VoltageOn | CimTopologyStatus.GroundOn);
        Assert.True(tob.IsInit);
        Assert.Equal(TmTopologyState.IsGrounded, tob.TopologyState);
        Assert.Contains(nameof(Tob.TopologyState), changed);

        tob.UpdateTopologyStatus(CimTopologyStatus.VoltageOn);
        Assert.Equal(TmTopologyState.Voltage, tob.TopologyState);
        // Off leaves the element without voltage.
        tob.UpdateTopologyStatus(CimTopologyStatus.Off);
        Assert.Equal(TmTopologyState.NotVoltaged, tob.TopologyState);
    }
}
