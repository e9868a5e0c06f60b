/*
 * Holds a list of event sets, each with an id, a name, flags for delete ban, auto-ack, sound and
 * filtering, and an event filter.
 */
using System.Collections.Generic;
using Belbeno.Oik.Tm.Interfaces;

namespace AppBaseNs.DataServices {
	public class TmEventHubDto {
		public List<Set> Sets { get; set; }

		public class Set {
			public string Id { get; set; }
			public string Name { get; set; }
			public bool DeleteBan { get; set; }
			public bool AutoAck { get; set; }
			public bool UseSound { get; set; }
			public bool UseFilter { get; set; }
			public TmEventFilter Filter { get; set; }
		}
	}
}
