/*
 * Plain pair of a file id and a repeat interval in milliseconds.
 */
using Belbeno.Oik.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AppBaseNs.TmServices
{
    public class SoundEntryXxx
    {
        public int FileId { get; set; }
	    public int RepeatIntervalInMs { get; set; }
    }
}
