/*
 * Keeps a per-record map from parameter code to equipment Guid inside the record's
 * ParametersValues under a reserved key. Get and Set both go through TryGetMap, which accepts the
 * map either as a typed dictionary or as JSON (a JObject or text). It writes the typed form back,
 * so later calls reuse that instance without deserializing again.
 */
using Belbeno.Oik.Modules.Documents.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Belbeno.Oik.Modules.Documents.Util
{
    /// <summary>
    /// Идентификаторы CIM-объектов для параметров, где выбор прибора — не в индексной переменной
    /// + «наименование в шкафе» (напр. РЗА в параметре АР), а полная форма АСФОН (БЗП) — внутри JSON записи,
    /// чтобы ГД восстанавливался без ручного сопоставления по ключу индексации.
    /// </summary>
    public static class OperjRecordEquipmentIds
    {
        public const string JsonKey = "__equipment_ids";

        public static Guid? Get(OperjRecord record, string code)
        {
            if (record == null || string.IsNullOrEmpty(code))
                return null;
            if (!TryGetMap(record, out var ids))
                return null;
            // A missing code and a value that is not a valid Guid both yield null.
            return ids.TryGetValue(code, out var raw) && Guid.TryParse(raw, out var id) ? id : (Guid?)null;
        }

        public static void Set(OperjRecord record, string code, Guid? equipmentId)
        {
            if (record == null || string.IsNullOrEmpty(code))
                return;
            // The result is ignored: an unreadable stored value is replaced by a fresh map, and
            // its contents are lost once the map is written back below.
            TryGetMap(record, out var ids);
            if (ids == null)
                ids = new Dictionary<string, string>();
            if (equipmentId.HasValue)
                ids[code] = equipmentId.Value.ToString();
            else
                ids.Remove(code);
            // The reserved key is removed when the map becomes empty, so the record carries no
            // empty entry.
            if (ids.Count == 0)
                record.ParametersValues.Remove(JsonKey);
            else
                record.ParametersValues[JsonKey] = ids;
        }

        /// <summary>
        /// Expects a non-null record, which both callers check. Returns false with ids null when
        /// the key is absent, holds null, or fails to deserialize.
        /// </summary>
        private static bool TryGetMap(OperjRecord record, out Dictionary<string, string> ids)
        {
            ids = null;
            if (!record.ParametersValues.TryGetValue(JsonKey, out var raw) || raw == null)
                return false;
            if (raw is Dictionary<string, string> dict)
            {
                ids = dict;
                return true;
            }
            try
            {
                ids = raw is JObject jo
                    ? jo.ToObject<Dictionary<string, string>>()
                    : JsonConvert.DeserializeObject<Dictionary<string, string>>(raw.ToString());
            }
            catch
            {
                ids = null;
            }
            if (ids == null)
                return false;
            // Replaces the stored JSON with the dictionary, so changes made by Set land in the
            // record itself.
            record.ParametersValues[JsonKey] = ids;
            return true;
        }
    }
}
