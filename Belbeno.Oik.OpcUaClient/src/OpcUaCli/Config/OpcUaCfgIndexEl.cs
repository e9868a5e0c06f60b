using System;

namespace Belbeno.Oik.OpcUaCli.Config
{
    /// <summary>
    /// Entry of a node id index: the node id text and the position of its item in the item list. Ordered by the
    /// text alone, so a binary search by node id finds the entries of that node.
    /// </summary>
    public class OpcUaCfgIndexEl : IComparable<OpcUaCfgIndexEl>
    {
        public uint Index;
        public string Str;

        public int CompareTo(OpcUaCfgIndexEl other) => string.CompareOrdinal(Str, other?.Str);
    }
}
