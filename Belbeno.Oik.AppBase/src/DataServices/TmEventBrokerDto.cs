/*
 * Holds a list of monitors, each with an id, a name, flags and an event filter, serialized with
 * Json.NET.
 */
using Belbeno.Oik.Tm.Interfaces;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AppBaseNs.DataServices
{
    public class TmEventBrokerDto
    {
        public List<Monitor> Monitors { get; set; }

        public class Monitor
        {
            public string Id { get; set; }

            public string Name { get; set; }

            public bool DeleteBan { get; set; }

            /// <summary>
            /// These attributes fix the JSON keys: UseFilter reads and writes IsProtected, Filter
            /// uses Sets, and NeedAckTypes uses UseNoAck. Renaming one of these properties does not
            /// change its key.
            /// </summary>
            [JsonProperty("UseSound")]            
            public bool UseSound { get; set; }

            [JsonProperty("IsProtected")]            
            public bool UseFilter { get; set; }

            [JsonProperty("Sets")]
            public TmEventFilter Filter { get; set; }

            [JsonProperty("UseNoAck")]
            public TmEventTypes NeedAckTypes { get; set; }
        }
    }
}
