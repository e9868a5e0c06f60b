namespace Belbeno.Oik.Tm.Interfaces
{
    /// <summary>
    /// Топологическое состояние для отображения. Значение 3 не названо, заземление - 4.
    /// Имена разных поколений клиента - синонимы одного значения.
    /// </summary>
    public enum TmTopologyState
    {
        Unknown = 0,
        None = Unknown,
        IsNotVoltaged = 1,
        NotVoltaged = IsNotVoltaged,
        /// <summary>Код 0 в oik_cim_topology.</summary>
        Closed = IsNotVoltaged,
        IsVoltaged = 2,
        Voltage = IsVoltaged,
        /// <summary>Код 1 в oik_cim_topology.</summary>
        OpenBkY = IsVoltaged,
        IsGrounded = 4,
        Grounded = IsGrounded,
        Ground = IsGrounded,
        /// <summary>Код 2 в oik_cim_topology.</summary>
        OpenSgbkP = IsGrounded,
    }
}
