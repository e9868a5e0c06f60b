namespace AppBaseNs.Interfaces;

/// <summary>
/// Runs an IThreadPayload on a named background thread.
/// </summary>
public interface IThreadLauncher
{
    /// <summary>
    /// Максимальное время ожидания завершения потока в миллисекундах при вызове функции Stop.
    /// </summary>
    int StopTimeoutInMilliseconds { get; set; }
    
    void Start(string threadName);

    void Stop();

    /// <summary>
    /// Waits at most millisecondsTimeout. The overload without an argument uses
    /// StopTimeoutInMilliseconds.
    /// </summary>
    void Stop(int millisecondsTimeout);
}
