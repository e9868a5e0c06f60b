/*
 * Reads an SDE XML scheme into memory and then rewrites that scheme's rows in the oik_tob table.
 * Parsing keeps each object that references numbered nodes and builds a shared map from node
 * number to VirtualNode, linking objects and nodes both ways. Saving upserts the scheme row,
 * deletes its old records, writes one row per kept object and one per virtual node, then stamps
 * the scheme as done. Node ids are offset by the highest object id found while parsing, so Parse
 * must run before SaveResults on the same instance. A parser holds state for one document; its
 * lists are never cleared between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Tob.Data;
using Belbeno.Oik.Utils;
using Npgsql;
using NpgsqlTypes;

namespace Belbeno.Oik.Modules.Tob.Xsde;

internal class XsdeParser
{
    #region Fields

    private readonly InitialModule _module;

    private readonly IInfrastructure _infr;

    private readonly WatchContext? _watchContext;

    /// <summary>
    /// Set by DbUpdateTob and interpolated into every SQL statement; Parse alone leaves it at zero.
    /// </summary>
    private int _schemeId;

    /// <summary>
    /// Title of the first Page; parsing fails without it, and saving stores it as the scheme name.
    /// </summary>
    private string? _schemeName;

    /// <summary>
    /// Starts at the document's lastSTag counter, or 0 if it is absent or unparsable, and rises to
    /// the largest sTag of any kept object; it is the base added to node numbers to form virtual
    /// node ids.
    /// </summary>
    private int _objectMaxId;

    /// <summary>
    /// Objects in document order that had at least one positive node number, a Tech element, and a
    /// non-negative type and tag.
    /// </summary>
    private readonly List<SdeObject> _objects = new();

    /// <summary>
    /// Keyed by node number; being sorted, virtual node rows are written in ascending number order.
    /// </summary>
    private readonly SortedDictionary<int, VirtualNode> _virtualNodes = new();

    /// <summary>
    /// One scheme element to be stored as an oik_tob row; the parser never sets Subtype, so it is
    /// written as null.
    /// </summary>
    public class SdeObject
    {
        public int TobType { get; set; }

        public int TobObject { get; set; }

        public int? Subtype { get; set; }

        public string? Name { get; set; }

        public string? VoltageLevel { get; set; }

        public string? BayName { get; set; }

        public string? BusName { get; set; }

        /// <summary>
        /// Distinct nodes the object touches, in the order first listed.
        /// </summary>
        public List<VirtualNode> VirtualNodes { get; set; } = new();
    }

    public class VirtualNode
    {
        /// <summary>
        /// Number as written in the document; always positive, since zero and unparsable entries
        /// are skipped.
        /// </summary>
        public int OriginalNum { get; set; }

        /// <summary>
        /// Every object that listed this node, each at most once.
        /// </summary>
        public List<SdeObject> Objects { get; } = new();
    }

    #endregion

    /// <summary>
    /// Takes the module from the static Instance, so InitialModule must have been constructed
    /// first.
    /// </summary>
    public XsdeParser(WatchContext? watchContext)
    {
        _module = InitialModule.Instance;
        _infr = _module.Infr;
        _watchContext = watchContext;
    }

    /// <summary>
    /// Stores the id before validating, then parses and saves in order, converting any failure into
    /// a BelbenoException that carries only the message text.
    /// </summary>
    public void DbUpdateTob(int schemeId, string xsdeContent)
    {
        _schemeId = schemeId;

        if (schemeId <= 0)
            throw new BelbenoException();

        // Holds a stage prefix only while parsing, so parse errors read as prefix, colon and
        // original message, while save errors keep just the original message.
        string? preMessage = null;

        try
        {
            preMessage = "Разбор XML";
            Parse(xsdeContent);
            preMessage = null;

            SaveResults();
        }
        catch (Exception ex)
        {
            if (preMessage != null)
                preMessage += ": ";

            // Only ex.Message is carried over; the inner exception object is not attached.
            throw new BelbenoException(preMessage + ex.Message);
        }
    }

    #region Parse Xml

    /// <summary>
    /// Parses and then records the stage in the watch context; nothing is written to the database.
    /// </summary>
    internal void Parse(string xsdeContent)
    {
        ParseCore(xsdeContent);

        _watchContext?.AddMessage("Разбор XML");
    }

    /// <summary>
    /// Throws BelbenoException when the root is not SDEDocument or when Pages/Page or its title is
    /// missing; a page without SDEObjects yields no objects and no error. Only the first Page is
    /// read.
    /// </summary>
    private void ParseCore(string xsdeContent)
    {
        var document = XDocument.Parse(xsdeContent);

        if (document.Root?.Name.LocalName != "SDEDocument")
            throw new BelbenoException("отсутствует заголовок редактора Модус");

        var root = document.Root;
        _objectMaxId = ConvertUtils.Parse(root.Element("Counters")?.Attribute("lastSTag")?.Value, 0);

        var page = root.Element("Pages")?.Element("Page");
        if (page == null)
            throw new BelbenoException("некорректная структура");

        _schemeName = page.Attribute("title")?.Value;
        if (_schemeName == null)
            throw new BelbenoException("отсутствует заголовок схемы");

        var types = page.Element("SDEObjects")?.Elements("Type");
        if (types == null)
            return;

        foreach (var type in types)
        {
            // Every child of a Type element is treated as an object, whatever its element name.
            foreach (var sdeObject in type.Elements())
            {
                var nodes = sdeObject.Attribute("nodes")?.Value;
                if (nodes != null)
                {
                    var numsStr = nodes.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    var obj = new SdeObject();

                    foreach (var nStr in numsStr)
                    {
                        var num = ConvertUtils.ParseInt(nStr, 0);
                        // Zero, negative and unparsable numbers (parsed as 0) are skipped, and a
                        // repeat within one object is linked once; e.g. nodes "4 9 4 0" links
                        // nodes 4 and 9.
                        if (num > 0 && obj.VirtualNodes.Exists(it => it.OriginalNum == num) == false)
                        {
                            // Nodes are shared across objects: the first object to cite a number
                            // creates the node and later ones join it.
                            if (!_virtualNodes.TryGetValue(num, out var node))
                            {
                                node = new VirtualNode { OriginalNum = num };
                                _virtualNodes.Add(num, node);
                            }

                            node.Objects.Add(obj);
                            obj.VirtualNodes.Add(node);
                        }
                    }

                    // Objects with no usable node number are dropped here; below, those without
                    // Tech or with a missing or non-numeric typ or sTag (parsed as -1) are dropped
                    // too.
                    if (obj.VirtualNodes.Count > 0)
                    {
                        obj.TobType = ConvertUtils.ParseInt(type.Attribute("typ")?.Value, -1);
                        obj.TobObject = ConvertUtils.ParseInt(sdeObject.Attribute("sTag")?.Value, -1);

                        var tech = sdeObject.Element("Tech");
                        if (tech != null)
                        {
                            obj.Name = tech.Attribute("DispName")?.Value;

                            // fDispNum is cut at the first '&' and split on ';' into bay and bus
                            // names; e.g. "B1;S2&x" gives bay B1 and bus S2, while "B1" gives only
                            // the bay.
                            nodes = tech.Attribute("fDispNum")?.Value;
                            if (nodes != null)
                            {
                                var i = nodes.IndexOf('&');
                                if (i != -1)
                                    nodes = nodes.Substring(0, i);

                                numsStr = nodes.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                                if (numsStr.Length > 0)
                                    obj.BayName = numsStr[0];

                                if (numsStr.Length > 1)
                                    obj.BusName = numsStr[1];
                            }

                            obj.VoltageLevel = tech.Attribute("voltage")?.Value;

                            if (obj.TobType >= 0 && obj.TobObject >= 0)
                            {
                                // Tracks the largest kept tag so node ids computed later stay
                                // above every stored object id.
                                if (obj.TobObject > _objectMaxId)
                                    _objectMaxId = obj.TobObject;

                                _objects.Add(obj);
                            }
                        }
                    }
                }
            }
        }
    }

    #endregion

    #region Save Results

    internal void SaveResults()
    {
        SaveResultsCore();

        _watchContext?.AddMessage("SQL Write" + (_module.UseSqlBulk ? " Bulk" : ""));
    }

    /// <summary>
    /// One connection and one command serve every statement in sequence, with parameters cleared
    /// before each reuse. need_update_tob is set true first and cleared only by the last statement,
    /// so it stays true if deleting or inserting throws.
    /// </summary>
    private void SaveResultsCore()
    {
        // Captured before any write, so the stored tob_timestamp marks the start of the save.
        var timestamp = DateTime.Now;
        using var connection = _infr.CreateOikSqlConnection();
        connection.Open();
        using var command = connection.CreateCommand();

        command.CommandText = $"SELECT exists(select 1 FROM oik_tob_scheme WHERE scheme_id={_schemeId})";
        // A null result counts as not existing, which leads to an insert.
        var exists = (bool?)command.ExecuteScalar() == true;

        command.CommandText = exists
            ? $"UPDATE oik_tob_scheme SET name = @name, need_update_tob = true WHERE scheme_id={_schemeId}"
            : $"INSERT INTO oik_tob_scheme (scheme_id, name, need_update_tob) VALUES({_schemeId}, @name, true)";

        command.Parameters.Clear();
        command.Parameters.Add("name", NpgsqlDbType.Text);
        command.Parameters["name"].Value = _schemeName ?? string.Empty;
        command.ExecuteNonQuery();

        // Removes every earlier record of this scheme so the rows written below replace them
        // completely.
        command.CommandText = $"DELETE FROM oik_tob WHERE tob_scheme={_schemeId}";
        command.ExecuteNonQuery();

        // UseSqlBulk is true by default, selecting binary COPY; both paths write the same columns
        // and values.
        if (_module.UseSqlBulk)
        {
            DbInsertTobRecordsV2(connection.DbConnection);
        }
        else
        {
            DbInsertTobRecordsV1(command);
        }

        // Reached only after all rows are written; it records the save time and clears the pending
        // flag.
        command.CommandText =
            $"UPDATE oik_tob_scheme SET tob_timestamp = @tob_timestamp, need_update_tob = false WHERE scheme_id={_schemeId}";

        command.Parameters.Clear();
        command.Parameters.Add("tob_timestamp", NpgsqlDbType.Timestamp);
        command.Parameters["tob_timestamp"].Value = timestamp;

        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Executes one parameterised INSERT per row: first each kept object, whose nodes array holds
    /// its virtual node ids, then each virtual node, whose nodes array holds the sTag of each
    /// linked object.
    /// </summary>
    private void DbInsertTobRecordsV1(NpgsqlCommand command)
    {
        command.CommandText =
            $@"INSERT INTO oik_tob
                            (id, tob_scheme, tob_type, tob_object, subtype, name, voltage_level, bay_name, bus_name, nodes)
                            VALUES
                            (@id, {_schemeId}, @tob_type, @tob_object, @subtype, @name, @voltage_level, @bay_name, @bus_name, @nodes)";

        command.Parameters.Clear();
        command.Parameters.Add("id", NpgsqlDbType.Uuid);
        command.Parameters.Add("tob_type", NpgsqlDbType.Integer);
        command.Parameters.Add("tob_object", NpgsqlDbType.Integer);
        command.Parameters.Add("subtype", NpgsqlDbType.Integer);
        command.Parameters.Add("name", NpgsqlDbType.Text);
        command.Parameters.Add("voltage_level", NpgsqlDbType.Text);
        command.Parameters.Add("bay_name", NpgsqlDbType.Text);
        command.Parameters.Add("bus_name", NpgsqlDbType.Text);
        command.Parameters.Add("nodes", NpgsqlDbType.Array | NpgsqlDbType.Integer);
        // Prepared once, since only parameter values change between rows.
        command.Prepare();

        foreach (var sdeObject in _objects)
        {
            // Maps each linked node to its id; e.g. with _objectMaxId 120 and nodes 4 and 9 this
            // gives [124, 129].
            var nodes = sdeObject.VirtualNodes?.Select(GetTobId).ToArray();

            command.Parameters["id"].Value = Guid.NewGuid();
            command.Parameters["tob_type"].Value = sdeObject.TobType;
            command.Parameters["tob_object"].Value = sdeObject.TobObject;
            command.Parameters["subtype"].Value = ConvertUtils.ToDbNull(sdeObject.Subtype);
            command.Parameters["name"].Value = ConvertUtils.ToDbNull(sdeObject.Name);
            command.Parameters["voltage_level"].Value = ConvertUtils.ToDbNull(sdeObject.VoltageLevel);
            command.Parameters["bay_name"].Value = ConvertUtils.ToDbNull(sdeObject.BayName);
            command.Parameters["bus_name"].Value = ConvertUtils.ToDbNull(sdeObject.BusName);
            command.Parameters["nodes"].Value = ConvertUtils.ToDbNull(nodes);

            command.ExecuteNonQuery();
        }

        foreach (var node in _virtualNodes.Values)
        {
            var nodes = node.Objects.Select(it => it.TobObject).ToArray();

            command.Parameters["id"].Value = Guid.NewGuid();
            command.Parameters["tob_type"].Value = TobTypeIds.VirtualConnectivityNode;
            // Uses the same id formula as the object rows, so both sides of each link refer to the
            // same number.
            command.Parameters["tob_object"].Value = GetTobId(node);
            command.Parameters["subtype"].Value = DBNull.Value;
            command.Parameters["name"].Value = DBNull.Value;
            command.Parameters["voltage_level"].Value = DBNull.Value;
            command.Parameters["bay_name"].Value = DBNull.Value;
            command.Parameters["bus_name"].Value = DBNull.Value;
            command.Parameters["nodes"].Value = nodes;

            command.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Streams the same rows as the INSERT path through one binary COPY; each row must supply the
    /// ten listed columns in exactly that order.
    /// </summary>
    private void DbInsertTobRecordsV2(NpgsqlConnection connection)
    {
        using (var writer = connection.BeginBinaryImport(
                   "COPY oik_tob (id, tob_scheme, tob_type, tob_object, subtype, name, voltage_level, bay_name, bus_name, nodes) FROM STDIN (FORMAT BINARY)"))
        {
            foreach (var sdeObject in _objects)
            {
                var nodes = sdeObject.VirtualNodes?.Select(GetTobId).ToArray();

                writer.StartRow();
                writer.Write(Guid.NewGuid(), NpgsqlDbType.Uuid);
                writer.Write(_schemeId, NpgsqlDbType.Integer);
                writer.Write(sdeObject.TobType, NpgsqlDbType.Integer);
                writer.Write(sdeObject.TobObject, NpgsqlDbType.Integer);
                writer.Write(sdeObject.Subtype, NpgsqlDbType.Integer);
                writer.Write(sdeObject.Name, NpgsqlDbType.Text);
                writer.Write(sdeObject.VoltageLevel, NpgsqlDbType.Text);
                writer.Write(sdeObject.BayName, NpgsqlDbType.Text);
                writer.Write(sdeObject.BusName, NpgsqlDbType.Text);
                writer.Write(nodes, NpgsqlDbType.Array | NpgsqlDbType.Integer);
            }

            foreach (var node in _virtualNodes.Values)
            {
                var nodes = node.Objects.Select(it => it.TobObject).ToArray();

                writer.StartRow();
                writer.Write(Guid.NewGuid(), NpgsqlDbType.Uuid);
                writer.Write(_schemeId, NpgsqlDbType.Integer);
                writer.Write(TobTypeIds.VirtualConnectivityNode, NpgsqlDbType.Integer);
                writer.Write(GetTobId(node), NpgsqlDbType.Integer);
                // These five nulls fill subtype, name, voltage_level, bay_name and bus_name, which
                // virtual nodes do not have.
                writer.WriteNull();
                writer.WriteNull();
                writer.WriteNull();
                writer.WriteNull();
                writer.WriteNull();
                writer.Write(nodes, NpgsqlDbType.Array | NpgsqlDbType.Integer);
            }

            // Complete finishes the import; if it is not reached, disposal cancels the COPY and no
            // rows are kept.
            writer.Complete();
            writer.Close();
        }
    }

    /// <summary>
    /// Offsets the node number past the largest object id; e.g. lastSTag 100 and a largest kept
    /// sTag of 120 give 120, so node 7 becomes 127. Because node numbers are positive, these ids
    /// exceed every kept object's sTag.
    /// </summary>
    private int GetTobId(VirtualNode virtualNode)
    {
        return _objectMaxId + virtualNode.OriginalNum;
    }

    #endregion
}
