namespace AppBaseNs.Interfaces;

public interface IThreadPayload
{
    /// <summary>
    /// Метод, выполняемый внутри фонового потока
    /// </summary>
    /// <param name="executorIdentity">Объект-идентификатор фонового потока</param>
    void Execute(object executorIdentity);
    
    /// <summary>
    /// Requests that Execute return. The thread is not stopped by force.
    /// </summary>
    void OrderStop();
}
