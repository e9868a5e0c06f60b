/*
 * Models the master service tree: each node names a program, links to its parent and children, and
 * holds properties whose class gives the node's kind. The properties classes form a chain from
 * MSTreeNodeProperties through ChildNodeProperties and ReservedNodeProperties to server-specific
 * classes. Each level adds the keys by which the tree reader tells the classes apart.
 */
using System.Collections.Generic;

namespace Belbeno.Oik.Tm.Interfaces
{
    /// <summary>
    /// Узел дерева главной службы (мастер-сервиса): программа и её свойства.
    /// </summary>
    public class MSTreeNode
    {
        /// <summary>
        /// Only Parent is set; the node is not added to the parent's Children, which the caller
        /// fills.
        /// </summary>
        public MSTreeNode(string progName, MSTreeNode parent = null)
        {
            ProgName = progName;
            Parent = parent;
        }

        /// <summary>Имя программы узла ("portcore", "pcsrv", "rbsrv", "delta_pc", "tmcalc_pc"...).</summary>
        public string ProgName { get; set; }
        public MSTreeNode Parent { get; set; }
        public List<MSTreeNode> Children { get; set; } = new();
        /// <summary>
        /// May be null; the writer then outputs an empty properties object.
        /// </summary>
        public MSTreeNodeProperties Properties { get; set; }

        public override string ToString() => ProgName;
    }

    /// <summary>Свойства любого узла главной службы.</summary>
    public class MSTreeNodeProperties
    {
        public bool NoStart { get; set; }
    }

    /// <summary>Свойства дочернего узла: сервер с именем канала.</summary>
    public class ChildNodeProperties : MSTreeNodeProperties
    {
        public string PipeName { get; set; } = string.Empty;
    }

    /// <summary>Свойства сервера с резервированием.</summary>
    public class ReservedNodeProperties : ChildNodeProperties
    {
        /// <summary>
        /// Its camel-case key "type" marks reserved server properties on reading, unless a more
        /// specific key is also present.
        /// </summary>
        public int Type { get; set; }
        public short Port { get; set; }
        public short BPort { get; set; }
        public bool CopyConfig { get; set; }
        public bool StopInactive { get; set; }
        public string BindAddr { get; set; } = string.Empty;
        public string Addr { get; set; } = string.Empty;
        /// <summary>
        /// Both timeouts keep 20 when the key is absent from the JSON being read.
        /// </summary>
        public short AbortTo { get; set; } = 20;
        public short RetakeTo { get; set; } = 20;
    }

    /// <summary>Свойства ТМ-сервера: пассивный режим.</summary>
    public class TmsNodeProperties : ReservedNodeProperties
    {
        /// <summary>
        /// Its key "passiveMode" selects this class even though "type" is present too.
        /// </summary>
        public bool PassiveMode { get; set; }
    }

    /// <summary>Свойства сервера дорасчёта.</summary>
    public class TmCalcNodeProperties : ChildNodeProperties
    {
        /// <summary>
        /// Serialized as "fUnr", the key that identifies calculation server properties.
        /// </summary>
        public bool FUnr { get; set; }
        public bool SRel { get; set; }
    }

    /// <summary>Свойства внешней задачи.</summary>
    public class ExternalTaskNodeProperties : ChildNodeProperties
    {
        /// <summary>
        /// The key "taskPath" selects this class when none of the reserved-server keys is present.
        /// </summary>
        public string TaskPath { get; set; } = string.Empty;
        public string TaskArguments { get; set; } = string.Empty;
        public string ConfigurationFilePath { get; set; } = string.Empty;
    }

    /// <summary>
    /// A read-only view of archive server settings.
    /// </summary>
    public interface IRbsNodeProperties
    {
        string RbfDirectory { get; }
        string DocPath { get; }
        string JournalSqlcs { get; }
        string DtmxSqlcs { get; }
        string BinPath { get; }
        string DataPath { get; }
        short RedirectorPort { get; }
        bool HasRedirector { get; }
    }

    /// <summary>Свойства сервера архива (СДД/ССД с SQL-переадресатором).</summary>
    public class RbsNodeProperties : ReservedNodeProperties, IRbsNodeProperties
    {
        public string RbfDirectory { get; set; } = string.Empty;
        public string DocPath { get; set; } = string.Empty;
        public string JournalSqlcs { get; set; } = string.Empty;
        public string DtmxSqlcs { get; set; } = string.Empty;
        public string BinPath { get; set; } = string.Empty;
        public string DataPath { get; set; } = string.Empty;
        public short RedirectorPort { get; set; }
        /// <summary>
        /// A port of zero means there is no redirector. This value is written as "hasRedirector"
        /// but has no setter, so it is ignored on reading.
        /// </summary>
        public bool HasRedirector => RedirectorPort != 0;
    }
}
