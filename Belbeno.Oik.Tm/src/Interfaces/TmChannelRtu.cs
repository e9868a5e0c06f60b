/*
 * Holds the identity and display text of a telemetry channel and of an RTU within a channel. An
 * RTU is addressed by both numbers, and its title falls back to that address when it has no name.
 */
namespace Belbeno.Oik.Tm.Interfaces
{
  public class TmChannel
  {
    public int ChannelId { get; }
    public string Name { get; set; } = string.Empty;

    public TmChannel(int channelId, string name = null)
    {
      ChannelId = channelId;
      Name = name ?? string.Empty;
    }

    public override string ToString() => $"{ChannelId}: {Name}";
  }

  public class TmRtu
  {
    public int ChannelId { get; }
    public int RtuId { get; }
    public string Name { get; set; } = string.Empty;

    public TmRtu(int channelId, int rtuId, string name = null)
    {
      ChannelId = channelId;
      RtuId = rtuId;
      Name = name ?? string.Empty;
    }

    /// <summary>"ch:rtu".</summary>
    public string Address => $"{ChannelId}:{RtuId}";

    /// <summary>
    /// Example: channel 3, RTU 7 named "North" gives "3:7 North"; with an empty name it gives
    /// "3:7".
    /// </summary>
    public string Title => string.IsNullOrEmpty(Name) ? Address : $"{Address} {Name}";

    public override string ToString() => Title;
  }
}
