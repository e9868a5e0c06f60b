using Opc.Ua;

namespace Belbeno.Oik.OpcUaCli.Config
{
    /// <summary>
    /// One OPC UA node of the task and the TM point its value goes to.
    /// </summary>
    public class OpcUaCfgItem
    {
        /// <summary>Browse path of the node from the root folder, e.g. "/Objects/2:Substation/2:T1/2:Ia".</summary>
        public string name;
        /// <summary>The node read and monitored: nodeIdFixed when given, else the node the browse path leads to.</summary>
        public NodeId nodeId;
        /// <summary>The node id the configuration names, if any.</summary>
        public NodeId nodeIdFixed;
        /// <summary>TM address ch &lt;&lt; 24 | rtu &lt;&lt; 16 | point; 0: the value is only traced.</summary>
        public uint tma;
        /// <summary>0x8000 status, 0x8001 analog (float), 0x8002 analog (integer).</summary>
        public ushort tm_type;
    }
}
