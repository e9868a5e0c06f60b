/*
 * A named tag list whose Tags text stores status, analog and accumulator addresses as JSON arrays
 * of numbers. ParseTagsText turns that text into three TmAddr lists, and BuildTagsText produces
 * the text from three address sequences. Both go through the nested JsonTags shape and Json.NET.
 */
using Belbeno.Oik.Tm.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AppBaseNs.DataServices
{
    public class TmTagListDto
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public int OwnerId { get; set; }

        public bool IsPublic { get; set; }

        public string Tags { get; set; }

        /// <summary>
        /// Always returns three non-null lists. Null text, or JSON that deserializes to null,
        /// leaves all three empty, while malformed JSON throws from Json.NET. Each number becomes a
        /// TmAddr of the type of the array it came from.
        /// </summary>
        public static void ParseTagsText(string text, out List<TmAddr> statuses, out List<TmAddr> analogs, out List<TmAddr> accums)
        {
            statuses = new List<TmAddr>();
            analogs = new List<TmAddr>();
            accums = new List<TmAddr>();

            var json = ParseTagsText(text);
            if (json == null)
                return;

            if (json.Statuses != null)
                statuses.AddRange(json.Statuses.Select(addr => new TmAddr(TmType.Status, addr)));
            if (json.Analogs != null)
                analogs.AddRange(json.Analogs.Select(addr => new TmAddr(TmType.Analog, addr)));
            if (json.Accums != null)
                accums.AddRange(json.Accums.Select(addr => new TmAddr(TmType.Accum, addr)));
        }

        public class JsonTags
        {
            public List<uint> Statuses { get; set; }
            public List<uint> Analogs { get; set; }
            public List<uint> Accums { get; set; }
        }

        private static JsonTags ParseTagsText(string text)
        {
            if (text == null)
                return null;

            return JsonConvert.DeserializeObject<JsonTags>(text);
        }

        public static string BuildTagsText(IEnumerable<TmAddr> statuses,
            IEnumerable<TmAddr> analogs, IEnumerable<TmAddr> accums)
        {
            var json = new JsonTags();

            // A null or empty sequence leaves its array null, which Json.NET writes as null by
            // default. For example, one status, no analogs and null accums give Statuses with one
            // number and the other two keys as null; parsing that back yields one status and two
            // empty lists.
            if (statuses != null)
            {
                json.Statuses = statuses.Select(it => it.ToInteger()).ToList();
                if (json.Statuses.Count == 0)
                    json.Statuses = null;
            }

            if (analogs != null)
            {
                json.Analogs = analogs.Select(it => it.ToInteger()).ToList();
                if (json.Analogs.Count == 0)
                    json.Analogs = null;
            }

            if (accums != null)
            {
                json.Accums = accums.Select(it => it.ToInteger()).ToList();
                if (json.Accums.Count == 0)
                    json.Accums = null;
            }

            return BuildTagsText(json);
        }

        private static string BuildTagsText(JsonTags json)
        {
            return JsonConvert.SerializeObject(json);
        }
    }
}
