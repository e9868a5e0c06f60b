/*
 * Keeps the tile documents of one tiles workspace and ties their ownership to membership in this
 * container. The owner passed to the constructor becomes the container's parent. A document that
 * enters through EnsureItem is marked as owned by a tiles container. A document leaves with its
 * owner type reset and its parent cleared, whether it is removed or replaced in Items or released
 * when the container deactivates with close. Two flags make ActivateItem do nothing while the
 * container is closing or while a nested activation is already running.
 */
using System.Linq;
using Caliburn.Micro;
using Belbeno.Oik.Utils;
using AppBaseNs.Interfaces;

namespace AppBaseNs.ShellServices
{
    
internal sealed class TileContainer : SyncAllActiveConductor<ITileDocument>
{
    private readonly ITileContainerOwner _owner;

    public TileContainer(ITileContainerOwner owner)
    {
        _owner = owner;
        // The owner is also the conductor's parent, so tiles reach the workspace through this
        // container.
        Parent = _owner;

        // Items removed or replaced in the collection are released as if closed, so their
        // ownership resets even if they left without DeactivateItem.
        Items.CollectionChanged +=
            delegate (object s, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    e.OldItems.OfType<ITileDocument>().Apply((it) => OnDeactivateItem(it, true));
                    break;
            }
        };
    }

    protected override void OnActivate()
    {
        base.OnActivate();
    }

    private bool _closing = false;

    protected override void OnDeactivate(bool close)
    {
        // Set for the whole shutdown so that a tile trying to reactivate during it is ignored by
        // ActivateItem; the finally resets the flag even if a tile throws.
        _closing = close;

        try
        {
            Items.ForEach((it) => OnDeactivateItem(it, close));

            base.OnDeactivate(close);
        }
        finally
        {
            _closing = false;
        }
    }

    private bool _activateItemGuard = false;

    public override void ActivateItem(ITileDocument item)
    {
        // Calls are dropped silently rather than queued, both during close and when
        // base.ActivateItem calls back in here.
        if (_closing || _activateItemGuard) return;

        // A null tile, a tile with no parent or a tile already parented here passes; only a tile
        // parented elsewhere throws.
        if (item != null && item.Parent != null && item.Parent != this)
            throw new System.SystemException("item has another parent");

        _activateItemGuard = true;
        try
        {
            base.ActivateItem(item);
        }
        finally
        {
            _activateItemGuard = false;
        }
    }

    public override void DeactivateItem(ITileDocument item, bool close)
    {
        base.DeactivateItem(item, close);
    }

    protected override ITileDocument EnsureItem(ITileDocument newItem)
    {
        if (newItem is IDocumentBaseInternal doc)
            doc.OwnerType = DocumentOwnerType.TilesContainer;

        return base.EnsureItem(newItem);
    }

    private void OnDeactivateItem(ITileDocument item, bool close)
    {
        if (item == null)
            return;

        // Plain deactivation keeps owner type and parent; only close releases them.
        if (!close)
            return;

        if (item is IDocumentBaseInternal doc)
        {
            doc.OwnerType = DocumentOwnerType.None;
            doc.Parent = null;
        }
    }

    protected override void OnActivationProcessed(ITileDocument item, bool success)
    {
        base.OnActivationProcessed(item, success);
    }

}

}
