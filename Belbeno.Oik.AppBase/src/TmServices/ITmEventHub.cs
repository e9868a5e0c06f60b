/*
 * Declares an event hub and the event sets it holds. The hub starts and stops asynchronously under
 * a cancellation token, clears its configuration, and lists sets, finds them by id, or returns
 * them as VarKey presentations. It also exposes a separate SoundSet. Each set has an id, a name, a
 * filter and DeleteBan and AutoAck flags. Sets raise events when their unacknowledged digest,
 * unacknowledged tail list or collection changes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Tm.Interfaces;


namespace AppBaseNs.TmServices
{
    public interface ITmEventHub
    {
        void ClearConfiguration();

        Task StartAsync(CancellationToken cancellationToken);

        Task StopAsync(CancellationToken cancellationToken);

        ITmEventSet SoundSet { get; }

        /// <summary>
        /// Returns concrete TmEventSet objects, while FindSet and SoundSet return the interface.
        /// </summary>
        IReadOnlyCollection<TmEventSet> GetSets();

        ITmEventSet FindSet(string id);

        IList<VarKeyPresentation> GetSetsAsVarKeys();

    }


    /// <summary>
    /// One filtered collection of event proxies. Acknowledging is asynchronous and removing is
    /// synchronous.
    /// </summary>
    public interface ITmEventSet
    {
        string Id { get; set; }

        string Name { get; set; }

        bool DeleteBan { get; }
        bool AutoAck { get; }

        TmEventFilter Filter { get; set; }

        /// <summary>
        /// Carries the TmEventImportances value that GetUnackedDigest also returns on demand.
        /// </summary>
        event TmEventDigestEventHandler UnackedDigestChanged;

        /// <summary>
        /// Carries the list that GetUnackedTailList also returns on demand.
        /// </summary>
        event TmEventTailListEventHandler UnackedTailListChanged;

        event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;

        IList<TmEventProxy> GetItems();

        TmEventImportances GetUnackedDigest();

        IList<TmEventProxy> GetUnackedTailList();

        /// <summary>
        /// Acknowledges one event and returns a Task, so callers await it before relying on the
        /// digest.
        /// </summary>
        Task AckItem(TmEventProxy item);

        Task AckAll();

        /// <summary>
        /// The bool result reports whether the item was removed.
        /// </summary>
        bool RemoveItem(TmEventProxy item);

        void RemoveRange(IEnumerable<TmEventProxy> items);

        void RemoveAllAcked();
    }

}
