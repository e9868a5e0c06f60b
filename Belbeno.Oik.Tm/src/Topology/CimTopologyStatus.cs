using System;

namespace Belbeno.Oik.Tm.Interfaces
{
    /// <summary>
    /// Топологическое состояние элемента модели, как его считает служба топологии. Биты
    /// независимы: 3 - под напряжением и заземлён одновременно.
    /// </summary>
    [Flags]
    public enum CimTopologyStatus : byte
    {
        None = 0,
        Off = None,
        UnknownTopology = None,
        VoltageOn = 0b01,
        Energized = VoltageOn,
        /// <summary>Под напряжением: можно искать маршрут до источника напряжения.</summary>
        CanTraceVoltage = VoltageOn,
        GroundOn = 0b10,
        Grounded = GroundOn,
        /// <summary>Заземлён: можно искать маршрут до источника заземления.</summary>
        CanTraceGround = GroundOn,
    }
}
