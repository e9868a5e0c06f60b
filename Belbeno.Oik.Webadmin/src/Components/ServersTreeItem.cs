/*
 * Describes one node of a servers tree: its Id, optional ParentId and HasChildren flag, an icon,
 * descriptive fields, a traceable server object, and a display Text built from Title, Comment and
 * CreationTime.
 */
using System;

using Belbeno.Oik.Tm.Interfaces;

using Telerik.FontIcons;
using Telerik.SvgIcons;

namespace Belbeno.Oik.Webadmin.Components
{
    public class ServersTreeItem
    {
        public uint Id { get; set; }
        public uint? ParentId { get; set; }
        public bool HasChildren { get; set; }
        public ISvgIcon? Icon { get; set; }
        public string? Title { get; set; }
        public string? Comment { get; set; }
        public DateTime? CreationTime { get; set; }

        public ITmServerTraceable? TraceObject { get; set; }
        /// <summary>
        /// Nulls concatenate as empty strings. For example, Title "A" with no Comment or
        /// CreationTime gives "A  - ", and the time's format depends on the current culture.
        /// </summary>
        public string Text => Title + " " + Comment + " - " + CreationTime.ToString();
    }
}
