/*
 * Contract for a disposable server link that is started and reports whether it is connected.
 */
namespace Belbeno.Oik.Web.ClientX.Interfaces;

public interface IServerService : IDisposable
{
    public bool IsConnected { get; }
    public void Start();
}
