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
        IsVoltaged = 2,
        Voltage = IsVoltaged,
        IsGrounded = 4,
        Grounded = IsGrounded,
        Ground = IsGrounded,
        /// <summary>
        /// Коды oik_cim_topology, как веб-клиент читает их (биты CimTopologyStatus): 0 без напряжения,
        /// 1 под напряжением, 2 заземлён.
        /// </summary>
        Closed = 0,
        OpenBkY = 1,
        OpenSgbkP = 2,
    }
}
