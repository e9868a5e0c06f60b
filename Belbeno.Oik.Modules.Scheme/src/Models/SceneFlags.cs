/*
 * Bit flags for a scene: None is zero and every other member is a distinct single bit, so values
 * combine with OR; for example, Model | ModelPassive gives 0x30.
 */
using System;

namespace Belbeno.Oik.Modules.Scheme.Models
{
    [Flags]
    public enum SceneFlags
    {
        None = 0x000,

        Res0001 = 0x0001,
        Res0002 = 0x0002,
        Res0004 = 0x0004,
        Res0008 = 0x0008,
        Model = 0x0010,
        ModelPassive = 0x20,
        Res0040 = 0x40,
        Res0080 = 0x0080,
        Res0100 = 0x100,
        Res0200 = 0x200,
        Res0400 = 0x400,
        Res0800 = 0x0800,
        Res1000 = 0x1000,
        Res2000 = 0x2000
    }
}
