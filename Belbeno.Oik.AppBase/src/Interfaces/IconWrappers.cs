/*
 * Document roles, both as combinable flags and as single role values.
 */
using Application = System.Windows.Application;
using System;

namespace AppBaseNs.Interfaces
{
    [Flags]
    public enum DocumentRoles
    {
        None = 0,
        Regular = 1 << 0,
        Overlay = 1 << 1,
        BarItem = 1 << 2,
        Tile = 1 << 3,
        FreeRole = 1 << 4,
        /// <summary>
        /// Widgets is 2 + 4 + 8 + 16 = 30, which is every named role bit except Regular. All is -1,
        /// so every bit is set, including unnamed ones.
        /// </summary>
        Widgets = Overlay + BarItem + Tile + FreeRole,
        All = -1,
        Icon = Overlay,
    }

    /// <summary>
    /// These are plain values from 1 to 5, not flags, and View and Edit both alias Overlay, value
    /// 2.
    /// </summary>
    public enum DocumentRole
    {
        None = 0,
        Regular = 1,
        Overlay = 2,
        BarItem = 3,
        Tile = 4,
        FreeRole = 5,
        View = Overlay,
        Edit = Overlay,
    }
}
