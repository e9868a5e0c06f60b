namespace Belbeno.Oik.Tm.Interfaces
{
    /// <summary>
    /// Тип трассировки топологии. Начинается с 1, значение 0 не названо.
    /// </summary>
    public enum TmTopologyTraceType
    {
        /// <summary>До источников напряжения.</summary>
        VoltageSource = 1,
        Voltage = VoltageSource,
        ByTm = VoltageSource,
        /// <summary>До источников заземления.</summary>
        GroundSource = 2,
        Ground = GroundSource,
        ByCommonTm = GroundSource,
        /// <summary>Смежный участок сети.</summary>
        AdjacentSection = 3,
        LostElement = AdjacentSection,
        Up = 4,
    }
}
