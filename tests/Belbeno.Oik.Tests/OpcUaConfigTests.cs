/*
 * Checks how OpcUaCliConfig.ParseConfig reads the XML task configuration from a file into settings
 * and into lists of polled and reported nodes. Settings that are missing or malformed keep their
 * defaults. A node that is malformed is dropped without dropping the nodes around it. A file that
 * cannot be read yields null. SortConfig then builds a sorted index from node-id string to list
 * position for each list, which can be searched with BinarySearch.
 */
using Xunit;
using Belbeno.Oik.OpcUaCli.Config;
using Opc.Ua;

namespace Belbeno.Oik.Tests;

/// <summary>
/// The OPC UA client task's configuration file: settings and their defaults, node elements, and what is refused.
/// </summary>
public class OpcUaConfigTests : IDisposable
{
    /// <summary>
    /// The file name is unique for each test instance. xUnit creates a new instance for each test,
    /// and Dispose deletes the file afterwards.
    /// </summary>
    private readonly string _path = Path.Combine(Path.GetTempPath(), $"opcuacli-{Guid.NewGuid():N}.cfg");

    public void Dispose() => File.Delete(_path);

    /// <summary>
    /// ParseConfig reads only from a path, so the XML is first written to the temp file.
    /// </summary>
    private OpcUaCliConfig Parse(string xml)
    {
        File.WriteAllText(_path, xml);
        return OpcUaCliConfig.ParseConfig(_path);
    }

    [Fact]
    public void Settings_AndNodes_AreRead()
    {
        // The attribute values test the parser's rules. "+ on" is read as true. Address, user and
        // password are kept whole, separators included. A reported period of 0 is accepted.
        var cfg = Parse("""
            <config>
              <opcua opcIsDebug="+ on" opcAddr="srv1:4841;srv2" opcUser="u1;u2" opcPwd="p1;p2" opcPollPeriod="500" opcReportedPeriod="0">
                <polled name="/Objects/2:A/2:Ia" tma="#TT1:2:4" />
                <polled name="/Objects/2:A/2:Tap" nodeId="ns=2;s=A.Tap" tma="#TT3:4:65535" integer="+" />
                <reported name="/Objects/2:A/2:Q1" tma="#TC255:255:1" />
                <reported name="/Objects/2:A/2:Note" />
              </opcua>
            </config>
            """);

        Assert.True(cfg.IsDebug);
        Assert.Equal("srv1:4841;srv2", cfg.OpcAddr);
        Assert.Equal("u1;u2", cfg.OpcUser);
        Assert.Equal("p1;p2", cfg.OpcPwd);
        Assert.Equal(500, cfg.OpcPollPeriod);
        Assert.Equal(0, cfg.OpcReportedPeriod);

        Assert.Equal(2, cfg.Polled.Count);
        Assert.Equal("/Objects/2:A/2:Ia", cfg.Polled[0].name);
        Assert.Null(cfg.Polled[0].nodeIdFixed);
        // tma packs "#TTc:r:p" as c<<24 | r<<16 | p. For example, #TT1:2:4 gives 0x01020004. The
        // last field can reach 65535, as the second node shows.
        Assert.Equal((1u << 24) | (2u << 16) | 4u, cfg.Polled[0].tma);
        // tm_type follows the prefix. TT gives 0x8001, or 0x8002 when integer="+" is set, and TC
        // gives 0x8000.
        Assert.Equal(0x8001, cfg.Polled[0].tm_type);
        Assert.Equal("ns=2;s=A.Tap", cfg.Polled[1].nodeIdFixed.ToString());
        Assert.Equal((3u << 24) | (4u << 16) | 65535u, cfg.Polled[1].tma);
        Assert.Equal(0x8002, cfg.Polled[1].tm_type);

        Assert.Equal(2, cfg.Reported.Count);
        Assert.Equal((255u << 24) | (255u << 16) | 1u, cfg.Reported[0].tma);
        Assert.Equal(0x8000, cfg.Reported[0].tm_type);
        // a node without tma is traced only
        Assert.Equal(0u, cfg.Reported[1].tma);
    }

    [Fact]
    public void MissingSettings_KeepTheirDefaults()
    {
        var cfg = Parse("<config><opcua /></config>");

        Assert.False(cfg.IsDebug);
        Assert.Equal("", cfg.OpcAddr);
        Assert.Equal(1000, cfg.OpcPollPeriod);
        Assert.Equal(60000, cfg.OpcReportedPeriod);
        Assert.Empty(cfg.Polled);
        Assert.Empty(cfg.Reported);
    }

    [Theory]
    [InlineData("-1")]
    [InlineData("1s")]
    public void WrongPeriod_KeepsTheDefault(string period)
    {
        // Both "-1" and "1s" are rejected for both periods. "-" reads as false.
        var cfg = Parse($"""<config><opcua opcIsDebug="-" opcPollPeriod="{period}" opcReportedPeriod="{period}" /></config>""");

        Assert.False(cfg.IsDebug);
        Assert.Equal(1000, cfg.OpcPollPeriod);
        Assert.Equal(60000, cfg.OpcReportedPeriod);
    }

    [Fact]
    public void UnreadableFile_GivesNoConfig()
    {
        // Three cases give null: a file that does not exist, XML that is not well formed, and a
        // config with no opcua element.
        Assert.Null(OpcUaCliConfig.ParseConfig(_path + ".missing"));
        Assert.Null(Parse("<config><opcua opcAddr=\"x\"></config>"));
        Assert.Null(Parse("<config />"));
    }

    /// <summary>
    /// The nodes that must be refused are one with no name, one with a nodeId that cannot be
    /// parsed, one with the unknown prefix TI, one whose second field is 256 and does not fit a
    /// byte, one that sets integer on TC, one that sets integer with no tma, and one whose element
    /// name is unknown.
    /// </summary>
    [Theory]
    [InlineData("""<polled tma="#TT1:2:4" />""")]
    [InlineData("""<polled name="/Objects/2:A" nodeId="ns=x;s=A" tma="#TT1:2:4" />""")]
    [InlineData("""<polled name="/Objects/2:A" tma="#TI1:2:4" />""")]
    [InlineData("""<polled name="/Objects/2:A" tma="#TT1:256:4" />""")]
    [InlineData("""<polled name="/Objects/2:A" tma="#TC1:2:3" integer="+" />""")]
    [InlineData("""<polled name="/Objects/2:A" integer="+" />""")]
    [InlineData("""<node name="/Objects/2:A" tma="#TT1:2:4" />""")]
    public void WrongNode_IsLeftOut_TheOthersStay(string wrong)
    {
        var cfg = Parse($"""
            <config><opcua>
              {wrong}
              <polled name="/Objects/2:B" tma="#TT1:2:5" />
            </opcua></config>
            """);

        Assert.Equal("/Objects/2:B", Assert.Single(cfg.Polled).name);
        Assert.Empty(cfg.Reported);
    }

    [Fact]
    public void SortConfig_IndexesTheNodeIdsOfEachList()
    {
        var cfg = Parse("""
            <config><opcua>
              <reported name="/Objects/2:C" />
              <reported name="/Objects/2:B" />
              <reported name="/Objects/2:A" />
              <polled name="/Objects/2:A" />
            </opcua></config>
            """);
        // Only nodes that have a resolved nodeId are indexed. Reported[1] (B) stays unset, so it
        // must be missing from the index.
        cfg.Reported[0].nodeId = NodeId.Parse("ns=2;s=C");
        cfg.Reported[2].nodeId = NodeId.Parse("ns=2;s=A");
        cfg.Polled[0].nodeId = NodeId.Parse("i=2258");

        OpcUaCliConfig.SortConfig(cfg);

        // Entries are ordered by their string, and each one keeps its position in the list. For
        // example, A sits third in Reported, so it gets Index 2 and comes first. BinarySearch then
        // finds C at entry 1 and gives a negative result for B.
        Assert.Equal(new[] { ("ns=2;s=A", 2u), ("ns=2;s=C", 0u) }, cfg.ReportedIdIndex.Select(e => (e.Str, e.Index)));
        Assert.Equal(1, cfg.ReportedIdIndex.BinarySearch(new OpcUaCfgIndexEl { Str = "ns=2;s=C" }));
        Assert.True(cfg.ReportedIdIndex.BinarySearch(new OpcUaCfgIndexEl { Str = "ns=2;s=B" }) < 0);
        Assert.Equal(("i=2258", 0u), (cfg.PolledIdIndex.Single().Str, cfg.PolledIdIndex.Single().Index));
    }
}
