/*
 * Reads and edits an IEC 61850 hierarchy kept per scheme: substations own voltage levels, levels
 * own bays, and LN instances of scheme elements hang either on a bay or directly on a substation.
 * Attribute bindings tie an LN instance's data attributes to telemetry addresses. Each method
 * opens and disposes its own connection. Adding and removing substations, levels and bays filter
 * on the scheme through the substation row, and their success is "at least one row affected", so a
 * duplicate or an out-of-scheme node gives false instead of an exception. GetIec61850Tree builds
 * the in-memory tree from four flat queries linked in code.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Dapper;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;

namespace AppBaseNs.DataServices
{
    /// <summary>
    /// The IEC 61850 structure of the schemes (oik_iec61850_*), as the scheme module's 61850 editors (113, 114)
    /// read and edit it: substations, their voltage levels and bays, the LN instance each scheme element is
    /// bound to, and the telemetry addresses bound to the data attributes of an LN instance.
    /// </summary>
    public partial class DbService
    {
        /// <summary>The scheme's substations, each holding its voltage levels (then bays) and the LN instances of its elements.</summary>
        public async Task<List<Iec61850Node>> GetIec61850Tree(int schemeId)
        {
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            var args = new { SchemeId = schemeId };
            // Substations are kept as a list because every later row looks up its parent in it.
            var substations = (await sql.DbConnection.QueryAsync<Iec61850Substation>(
                "SELECT id FROM oik_iec61850_substation WHERE scheme = @SchemeId ORDER BY id", args)).ToList();
            // Levels, bays and LNs are limited to the scheme through the join with the substation,
            // and each comes ordered by its own id, which becomes the children's order within a
            // parent.
            var voltages = await sql.DbConnection.QueryAsync<Iec61850Voltage>(
                @"SELECT v.substation_id, v.id FROM oik_iec61850_voltage v
                    JOIN oik_iec61850_substation s ON s.id = v.substation_id
                  WHERE s.scheme = @SchemeId ORDER BY v.id", args);
            var bays = await sql.DbConnection.QueryAsync<Iec61850Bay>(
                @"SELECT b.substation_id, b.voltage_id, b.id FROM oik_iec61850_bay b
                    JOIN oik_iec61850_substation s ON s.id = b.substation_id
                  WHERE s.scheme = @SchemeId ORDER BY b.id", args);
            var lns = await sql.DbConnection.QueryAsync<Iec61850Ln>(
                @"SELECT l.substation_id, l.voltage_id, l.bay_id, l.ln_instance AS id FROM oik_iec61850_sch_ln l
                    JOIN oik_iec61850_substation s ON s.id = l.substation_id
                  WHERE s.scheme = @SchemeId ORDER BY l.ln_instance", args);

            // Each substation's Children is created before any level is appended to it.
            foreach (var substation in substations)
            {
                substation.Children = new BindableCollection<Iec61850Node>();
            }
            foreach (var voltage in voltages)
            {
                // The join guarantees the level's substation was read, so First finds it.
                voltage.Substation = substations.First(s => s.Id == voltage.SubstationId);
                voltage.Children = new BindableCollection<Iec61850Node>();
                voltage.Substation.Children.Add(voltage);
            }
            foreach (var bay in bays)
            {
                bay.Substation = substations.First(s => s.Id == bay.SubstationId);
                // A bay finds its level among its substation's children, so the voltage loop must
                // run before this one.
                bay.Voltage = bay.Substation.Children.OfType<Iec61850Voltage>().First(v => v.Id == bay.VoltageId);
                bay.Children = new BindableCollection<Iec61850Node>();
                bay.Voltage.Children.Add(bay);
            }
            // LNs are linked last, after every level and bay exists.
            foreach (var ln in lns)
            {
                ln.Children = new BindableCollection<Iec61850Node>();
                var substation = substations.First(s => s.Id == ln.SubstationId);
                // A null bay id places the LN directly under the substation; otherwise its bay is
                // found through its level, and OfType skips the LNs the substation may already
                // hold.
                var parent = ln.BayId == null
                    ? substation
                    : substation.Children.OfType<Iec61850Voltage>().First(v => v.Id == ln.VoltageId).Children.First(b => b.Id == ln.BayId);
                // One LN's children list stays empty; it is created so tree consumers can treat
                // every node alike.
                parent.Children.Add(ln);
            }
            // Only substations are returned; levels, bays and LNs are reached through Children.
            return substations.Cast<Iec61850Node>().ToList();
        }

        /// <summary>The substations of every scheme (their ids are unique across schemes).</summary>
        public async Task<List<Iec61850SubstationDto>> GetIec61850Substations()
        {
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            // No scheme filter, so this lists the substations of all schemes.
            return (await sql.DbConnection.QueryAsync<Iec61850SubstationDto>("SELECT id FROM oik_iec61850_substation ORDER BY id")).ToList();
        }

        /// <summary>False when a substation with that id exists already.</summary>
        public async Task<bool> AddIec61850Substation(int schemeId, string substationId)
        {
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            // ON CONFLICT DO NOTHING makes an existing id insert zero rows, which the comparison
            // turns into false.
            const string query = "INSERT INTO oik_iec61850_substation (id, scheme) VALUES (@Id, @SchemeId) ON CONFLICT DO NOTHING";
            return await sql.DbConnection.ExecuteAsync(query, new { Id = substationId, SchemeId = schemeId }) > 0;
        }

        public async Task<bool> RemoveIec61850Substation(int schemeId, Iec61850Substation substation)
        {
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            // Matching on the scheme as well means a substation of another scheme is left alone
            // and false comes back.
            const string query = "DELETE FROM oik_iec61850_substation WHERE id = @Id AND scheme = @SchemeId";
            return await sql.DbConnection.ExecuteAsync(query, new { substation.Id, SchemeId = schemeId }) > 0;
        }

        /// <summary>False when the level exists already or the substation is not the scheme's.</summary>
        public async Task<bool> AddIec61850Voltage(int schemeId, Iec61850Substation substation, string voltageId)
        {
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            // The insert selects from the substation row filtered by scheme, so a substation
            // outside the scheme yields no row to insert.
            const string query = @"INSERT INTO oik_iec61850_voltage (substation_id, id)
                                   SELECT id, @VoltageId FROM oik_iec61850_substation WHERE id = @SubstationId AND scheme = @SchemeId
                                   ON CONFLICT DO NOTHING";
            return await sql.DbConnection.ExecuteAsync(query, new { SubstationId = substation.Id, VoltageId = voltageId, SchemeId = schemeId }) > 0;
        }

        public async Task<bool> RemoveIec61850Voltage(int schemeId, Iec61850Voltage voltage)
        {
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            // USING joins the substation, so only a level whose substation is in the given scheme
            // is deleted.
            const string query = @"DELETE FROM oik_iec61850_voltage v USING oik_iec61850_substation s
                                   WHERE s.id = v.substation_id AND s.scheme = @SchemeId AND v.substation_id = @SubstationId AND v.id = @Id";
            return await sql.DbConnection.ExecuteAsync(query, new { voltage.SubstationId, voltage.Id, SchemeId = schemeId }) > 0;
        }

        public async Task<List<Iec61850BayDto>> GetIec61850BaysInVoltage(Iec61850Voltage voltage)
        {
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            // No scheme filter: the level's substation and id alone select the bays.
            const string query = @"SELECT substation_id, voltage_id, id FROM oik_iec61850_bay
                                   WHERE substation_id = @SubstationId AND voltage_id = @Id ORDER BY id";
            return (await sql.DbConnection.QueryAsync<Iec61850BayDto>(query, new { voltage.SubstationId, voltage.Id })).ToList();
        }

        /// <summary>False when the bay exists already or the level is not of the scheme's substation.</summary>
        public async Task<bool> AddIec61850Bay(int schemeId, Iec61850Voltage voltage, string bayId)
        {
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            // The row comes from the level joined to its substation, so both must exist in the
            // scheme for the bay to be inserted; a duplicate is skipped.
            const string query = @"INSERT INTO oik_iec61850_bay (substation_id, voltage_id, id)
                                   SELECT v.substation_id, v.id, @BayId FROM oik_iec61850_voltage v
                                     JOIN oik_iec61850_substation s ON s.id = v.substation_id
                                   WHERE s.scheme = @SchemeId AND v.substation_id = @SubstationId AND v.id = @VoltageId
                                   ON CONFLICT DO NOTHING";
            return await sql.DbConnection.ExecuteAsync(query, new { voltage.SubstationId, VoltageId = voltage.Id, BayId = bayId, SchemeId = schemeId }) > 0;
        }

        public async Task<bool> RemoveIec61850Bay(int schemeId, Iec61850Bay bay)
        {
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            // A bay is matched on its full key and its substation's scheme.
            const string query = @"DELETE FROM oik_iec61850_bay b USING oik_iec61850_substation s
                                   WHERE s.id = b.substation_id AND s.scheme = @SchemeId
                                     AND b.substation_id = @SubstationId AND b.voltage_id = @VoltageId AND b.id = @Id";
            return await sql.DbConnection.ExecuteAsync(query, new { bay.SubstationId, bay.VoltageId, bay.Id, SchemeId = schemeId }) > 0;
        }

        /// <summary>
        /// Binds to the substation the elements whose LN class the substation holds (YPTR); gives how many
        /// were bound or moved there.
        /// </summary>
        public Task<int> AddElementsToSubstation(int schemeId, Iec61850Substation substation, List<SchemeElementDto> elements) =>
            AddElementsToIec61850Place(schemeId, substation.Id, null, null, true, elements);

        /// <summary>
        /// Binds to the bay the elements whose LN class a bay holds (any mapped class but YPTR); gives how many
        /// were bound or moved there. An element keeps its LN instance (and its attributes' addresses) when moved.
        /// </summary>
        public Task<int> AddElementsToIec61850Bay(int schemeId, Iec61850Bay bay, List<SchemeElementDto> elements) =>
            AddElementsToIec61850Place(schemeId, bay.SubstationId, bay.VoltageId, bay.Id, false, elements);

        /// <summary>
        /// Shared by the substation and bay variants: toSubstation chooses which mapped element
        /// classes qualify, and level and bay ids stay null when binding to a substation.
        /// </summary>
        private async Task<int> AddElementsToIec61850Place(int schemeId, string substationId, string voltageId, string bayId,
                                                           bool toSubstation, List<SchemeElementDto> elements)
        {
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            // The mapping table is read once per call and searched in memory for each element.
            var mappings = await sql.DbConnection.QueryAsync<Iec61850LnTobMappingDto>("SELECT tob_type, tob_subtype, ln_name FROM oik_iec61850_ln_tob");
            // A new LN instance is numbered after the highest number of its class, e.g. XCBR3 after XCBR2.
            const string query = @"INSERT INTO oik_iec61850_sch_ln (scheme, type, object, substation_id, voltage_id, bay_id, ln_instance)
                                   SELECT @Scheme, @Type, @Id, s.id, @VoltageId, @BayId,
                                          @LnName || (SELECT coalesce(max(substr(ln_instance, length(@LnName) + 1)::integer), 0) + 1
                                                      FROM oik_iec61850_sch_ln WHERE ln_instance ~ ('^' || @LnName || '[0-9]+$'))
                                   FROM oik_iec61850_substation s WHERE s.id = @SubstationId AND s.scheme = @SchemeId
                                   ON CONFLICT (scheme, type, object) DO UPDATE
                                     SET substation_id = excluded.substation_id, voltage_id = excluded.voltage_id, bay_id = excluded.bay_id
                                     WHERE (oik_iec61850_sch_ln.substation_id, oik_iec61850_sch_ln.voltage_id, oik_iec61850_sch_ln.bay_id)
                                           IS DISTINCT FROM (excluded.substation_id, excluded.voltage_id, excluded.bay_id)";
            var count = 0;
            foreach (var element in elements)
            {
                // An element matches on type and subtype; one with no mapping, or whose class
                // belongs to the other kind of place, is skipped without a query.
                var mapping = mappings.FirstOrDefault(m => m.TobType == element.Type && m.TobSubtype == element.Subtype);
                if (mapping == null || mapping.BelongsToSubstation != toSubstation)
                    continue;
                // An already bound element only has its place updated and keeps its ln_instance;
                // if it is already in this place the WHERE skips it and 0 is added, as for a
                // substation outside the scheme. E.g. one unmapped, one already here and one new
                // element give 1.
                count += await sql.DbConnection.ExecuteAsync(query, new
                {
                    element.Scheme, element.Type, element.Id, mapping.LnName,
                    SubstationId = substationId, VoltageId = voltageId, BayId = bayId, SchemeId = schemeId
                });
            }
            return count;
        }

        public Task<List<SchemeElementDto>> GetElementsInIec61850Substation(int schemeId, Iec61850Substation substation) =>
            GetElementsInIec61850Place(schemeId, "substation_id = @SubstationId", new { SubstationId = substation.Id });

        public Task<List<SchemeElementDto>> GetElementsInIec61850Voltage(int schemeId, Iec61850Voltage voltage) =>
            GetElementsInIec61850Place(schemeId, "substation_id = @SubstationId AND voltage_id = @VoltageId",
                                       new { voltage.SubstationId, VoltageId = voltage.Id });

        public Task<List<SchemeElementDto>> GetElementsInIec61850Bay(int schemeId, Iec61850Bay bay) =>
            GetElementsInIec61850Place(schemeId, "substation_id = @SubstationId AND voltage_id = @VoltageId AND bay_id = @BayId",
                                       new { bay.SubstationId, bay.VoltageId, BayId = bay.Id });

        /// <summary>
        /// Each caller passes a fixed condition whose values come in as parameters.
        /// </summary>
        private async Task<List<SchemeElementDto>> GetElementsInIec61850Place(int schemeId, string condition, object values)
        {
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            // The anonymous object's properties become parameters, and SchemeId is added beside
            // them.
            var parameters = new DynamicParameters(values);
            parameters.Add("SchemeId", schemeId);
            // object is aliased to id so it fills the DTO's Id.
            var query = $"SELECT scheme, type, object AS id FROM oik_iec61850_sch_ln WHERE scheme = @SchemeId AND {condition}";
            return (await sql.DbConnection.QueryAsync<SchemeElementDto>(query, parameters)).ToList();
        }

        /// <summary>The LN instance the element is bound to, or null.</summary>
        public async Task<Iec61850Ln> GetIec61850LnForElement(SchemeElementDto element)
        {
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string query = @"SELECT ln_instance AS id, substation_id, voltage_id, bay_id FROM oik_iec61850_sch_ln
                                   WHERE scheme = @Scheme AND type = @Type AND object = @Id";
            // No row means the element has no LN instance, and null comes back.
            var ln = await sql.DbConnection.QueryFirstOrDefaultAsync<Iec61850Ln>(query, new { element.Scheme, element.Type, element.Id });
            // Children is set so the LN can be handled like the tree's nodes.
            if (ln != null)
                ln.Children = new BindableCollection<Iec61850Node>();
            return ln;
        }

        /// <summary>Removes the LN instance, with the addresses bound to its attributes.</summary>
        public async Task<bool> RemoveIec61850LnInstance(Iec61850Ln ln)
        {
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            // The instance is matched by its name alone, without a scheme.
            return await sql.DbConnection.ExecuteAsync("DELETE FROM oik_iec61850_sch_ln WHERE ln_instance = @Id", new { ln.Id }) > 0;
        }

        /// <summary>The data attributes of the LN instance's class, with the address bound to each (none for a null LN).</summary>
        public async Task<List<Iec61850LnDataAttribute>> GetIec61850LnDataAttributes(Iec61850Ln ln)
        {
            if (ln == null)
                return new List<Iec61850LnDataAttribute>();
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            // The left join lists every attribute defined for the LN's class, bound or not; an
            // unbound one gets tma 0 and tm_type 0. do is quoted because it is an SQL keyword.
            const string query = @"SELECT @Ln AS ln, c.""do"", c.do_caption, c.da, c.da_caption, coalesce(b.tma, 0) AS tma, coalesce(b.tm_type, 0) AS tm_type
                                   FROM oik_iec61850_ln_da c
                                     LEFT JOIN oik_iec61850_ln_da_tma b ON b.ln = @Ln AND b.""do"" = c.""do"" AND b.da = c.da
                                   WHERE c.ln = @LnClass
                                   ORDER BY c.""do"", c.da";
            // The instance name selects the bindings (Ln), and the class name derived from it
            // selects the attribute definitions (LnClass).
            var list = (await sql.DbConnection.QueryAsync<Iec61850LnDataAttribute>(query, new { Ln = ln.Id, LnClass = Iec61850Util.RemoveLnIndex(ln.Id) })).ToList();
            // Only bound attributes, with a non-zero type, get an address object.
            foreach (var da in list.Where(da => da.TmType != 0))
            {
                da.TmAddr = TmAddr.CreateFromTma((TmType)da.TmType, da.Tma);
            }
            return list;
        }

        public async Task<bool> AddIec61850LnDataAttributeBinding(Iec61850LnDataAttribute da, TmAddr tmAddr)
        {
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            // Rebinding an attribute replaces its address and type instead of failing on the key.
            const string query = @"INSERT INTO oik_iec61850_ln_da_tma (ln, ""do"", da, tma, tm_type) VALUES (@Ln, @Do, @Da, @Tma, @TmType)
                                   ON CONFLICT (ln, ""do"", da) DO UPDATE SET tma = excluded.tma, tm_type = excluded.tm_type";
            return await sql.DbConnection.ExecuteAsync(query, new { da.Ln, da.Do, da.Da, Tma = tmAddr.ToTma(), TmType = (int)tmAddr.Type }) > 0;
        }

        public async Task<bool> RemoveIec61850LnDataAttributeBinding(Iec61850LnDataAttribute da)
        {
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            // The attribute is matched by LN instance, data object and data attribute.
            const string query = @"DELETE FROM oik_iec61850_ln_da_tma WHERE ln = @Ln AND ""do"" = @Do AND da = @Da";
            return await sql.DbConnection.ExecuteAsync(query, new { da.Ln, da.Do, da.Da }) > 0;
        }

        /// <summary>Asks the user for one of the bays of the scheme's substations; null when there is none or on cancel.</summary>
        public async Task<Iec61850Bay> SelectIec61850Bay(int schemeId)
        {
            // The using block ends before the dialog, so no connection stays open while the user
            // chooses.
            List<Iec61850Bay> bays;
            using (var sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();
                const string query = @"SELECT b.substation_id, b.voltage_id, b.id FROM oik_iec61850_bay b
                                         JOIN oik_iec61850_substation s ON s.id = b.substation_id
                                       WHERE s.scheme = @SchemeId
                                       ORDER BY b.substation_id, b.voltage_id, b.id";
                bays = (await sql.DbConnection.QueryAsync<Iec61850Bay>(query, new { SchemeId = schemeId })).ToList();
            }
            var index = -1;
            // Options are keyed by list position and shown as "substation / level / bay", so the
            // chosen key indexes straight back into bays.
            var options = new SelectDialogOptions
            {
                Title = "Выбор присоединения",
                Values = bays.Select((bay, i) => (bay, i)).ToDictionary(p => p.i, p => $"{p.bay.SubstationId} / {p.bay.VoltageId} / {p.bay.Id}"),
            };
            // The callback stores the chosen key; false from the dialog gives null.
            if (!await _infr.WindowModalService.TrySelectAsync(i => index = i, options))
                return null;
            // index was set by the callback before TrySelectAsync returned true.
            return bays[index];
        }
    }
}
