namespace Belbeno.Oik.Tm.Interfaces
{
    /// <summary>
    /// Members start at 1, so the default value 0 names no member.
    /// </summary>
    public enum TmTopologyType
    {
        Voltage = 1, // Топологический тип Напряжение
        Ground = 2 // Топологический тип Земля
    }
}
