/*
 * Wraps a TmChannel as a tree item. Its Id is the channel number and its Title is the channel
 * name.
 */
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Webadmin.Models.Monitors;

public class ChannelTreeItem : ITmsTreeItem
{
    public string Id => $"{Channel.ChannelId}";

    public string Title => Channel.Name;

    public TmChannel Channel { get; init; }

    public ICollection<ITmsTreeItem> Children { get; } = new List<ITmsTreeItem>();
}
