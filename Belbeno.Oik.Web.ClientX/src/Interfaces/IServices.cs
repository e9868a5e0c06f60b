using Belbeno.Oik.Web.ClientX.Models.Tm;

namespace Belbeno.Oik.Web.ClientX.Interfaces;

public interface ILoginService
{
    Task<(bool success, string errorMessage)> TryLogin(string username, string password);
    Task Logout();
    Task CheckIfAlreadyLoggedIn();
}

/// <summary>The connection to the API's hub that relays the TM server's topics.</summary>
public interface IMqttClient : IAsyncDisposable
{
    Task Start();
}

/// <summary>The clock and blink ticks the widgets and schemes follow.</summary>
public interface IAppTimers : IDisposable
{
    void Start();
}

/// <summary>Follows the alerts digest and sounds the alarm of unacknowledged alerts.</summary>
public interface IAlertsBroker : IDisposable
{
    IReadOnlyList<TmAlertDigest> Digest { get; }
    void Start();
}

public interface IClipboardService
{
    Task Copy(string text);
    Task Copy(TmAddr tmAddr);
}
