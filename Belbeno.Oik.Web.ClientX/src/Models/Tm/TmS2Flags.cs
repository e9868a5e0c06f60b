/*
 * Bit flags that combine with |: bits 0, 1 and 14, with None as no bits set.
 */
using System;

namespace Belbeno.Oik.Web.ClientX.Models.Tm;

[Flags]
public enum TmS2Flags
{
    None = 0,
    Break = 1 << 0,
    Malfunction = 1 << 1,
    /// <summary>
    /// Bit 14 has the value 16384; bits 2 to 13 have no named member.
    /// </summary>
    Intermediate = 1 << 14,
}
