/*
 * A leaf tree node wrapping a TmRtu. Address joins the channel and RTU numbers, so channel 3 with
 * RTU 12 gives "3:12".
 */
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Webadmin.Models.Monitors;

public class RtuTreeItem : ITmsTreeItem
{
    public string Id => $"{Rtu.RtuId}";

    public string Title => Rtu.Name;

    public string Address => $"{Rtu.ChannelId}:{Rtu.RtuId}";

    public ICollection<ITmsTreeItem> Children => Array.Empty<ITmsTreeItem>();

    public TmRtu Rtu { get; init; }

    public int RtuId => Rtu.RtuId;
}
