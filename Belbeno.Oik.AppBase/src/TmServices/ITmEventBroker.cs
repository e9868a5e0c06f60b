/*
 * Contracts for an event broker that is started and stopped asynchronously. The broker publishes
 * two forms of alert digest, an alert tail list and a sound digest, and owns a set of event
 * monitors. Most getters are paired with a change event, so a consumer can read the current value
 * and then subscribe for updates. Monitors are found by string id. Each monitor keeps its own
 * filtered items, and separate unacknowledged tail lists and digests for tm events and for user
 * actions.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;
using AppBaseNs.DataPresentation;


namespace AppBaseNs.TmServices
{
	public interface IEventsDigestProvider
	{
		EventsDigest GetDigest();
		event TmEventsDigestEventHandler DigestChanged;
	}

	public interface ITmEventBroker
	{		
		void ClearConfiguration();

		Task StartAsync();

		Task StopAsync();

		//Alarms1 digest
		IEventsDigestProvider AlertsDigestProvider { get; }

		event TmEventsDigestEventHandler AlertsDigest1Changed;

		event TmAlertsDigestEventHandler AlertsDigest2Changed;

		EventsDigest GetAlertsDigest1();

		AlertsDigest GetAlertsDigest2();

		event TmAlertsTailListEventHandler AlertsTailListChanged;

		IList<TmAlert> GetAlertsTailList();

		//Digest of notifications for what may require sound playing
		event SoundDigestEventHandler SoundDigestChanged;

		TmEventImportances GetSoundDigest();

		ITmEventMonitor SoundMonitor { get; }


		/// <summary>
		/// Returns the concrete TmEventMonitor type rather than the ITmEventMonitor interface.
		/// </summary>
		IReadOnlyCollection<TmEventMonitor> GetMonitors();

		ITmEventMonitor FindMonitor(string id);

		/// <summary>
		/// T must be a reference type implementing ITmEventMonitor, so callers get the monitor
		/// already typed.
		/// </summary>
		T FindMonitor<T>(string id) where T : class, ITmEventMonitor;

		IList<VarKeyPresentation> GetMonitorsAsVarKeys();

		IList<VarKeyPresentation> GetMonitorsAsVarKeys<T>() where T : class, ITmEventMonitor;
	}

	public interface ITmEventMonitor
	{
		string Id { get; set; }

		string Name { get; set; }

		bool DeleteBan { get; }

		TmEventFilter Filter { get; set; }

		TmEventTypes NeedAckTypes { get; }

		IList<TmUnionEventProxy> GetItems();

		IList<TmUnionEventProxy> GetUnackedTmEventTailList();

		IList<TmUnionEventProxy> GetUnackedUserActionTailList();

		EventsDigest GetUnackedTmEventDigest();

		EventsDigest GetUnackedUserActionDigest();

		IEventsDigestProvider UnackedDigestProvider { get; }

		event NotifyCollectionChangedEventHandler CollectionChanged;

		event TmEventsDigestEventHandler UnackedTmEventDigestChanged;

		event TmEventsDigestEventHandler UnackedUserActionDigestChanged;

		event TmEventsTailListEventHandler UnackedTmEventTailListChanged;

		event TmEventsTailListEventHandler UnackedUserActionTailListChanged;

		/// <summary>
		/// Acknowledgement is asynchronous, while the removal methods below are synchronous.
		/// </summary>
		Task AckItem(TmUnionEventProxy item);

		Task AckAll();

		bool RemoveItem(TmUnionEventProxy item);

		void RemoveRange(IEnumerable<TmUnionEventProxy> items);

		void RemoveAllAcked();
	}
}
