/*
 * Abstract base for components that need the connection service, the popup service and the
 * cascaded authentication service. It supplies both sync and async disposal, and subclasses
 * release their resources by overriding Dispose(bool) or DisposeAsyncCore.
 */
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Services;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Webadmin.Shared;

public abstract class OikComponent : ComponentBase, IDisposable, IAsyncDisposable
{
    [Inject]
    public IOikConnection OikConn { get; set; }

    [Inject]
    public IPopupService PopupService { get; set; }

    [CascadingParameter(Name = nameof(AuthService))]
    public OikAuthenticationService AuthService { get; set; }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public async ValueTask DisposeAsync()
    {
        await DisposeAsyncCore().ConfigureAwait(false);

        Dispose(false);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing) { }

    /// <summary>
    /// By default this runs Dispose(true), so async disposal runs a subclass's Dispose(bool)
    /// cleanup; DisposeAsync then also calls Dispose(false).
    /// </summary>
    protected virtual ValueTask DisposeAsyncCore()
    {
        Dispose(true);
        return ValueTask.CompletedTask;
    }
}
