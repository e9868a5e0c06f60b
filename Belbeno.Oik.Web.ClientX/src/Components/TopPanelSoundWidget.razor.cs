/*
 * Turns sound on and off from the top panel. _isServiceActive holds whether the sound service is
 * not suspended, and it is read again from the service after each toggle. When the service is
 * disabled the flag stays false. In that case, or when suspension is not allowed, a click only
 * shows an error toast and changes nothing.
 */
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Resources.Localization;

namespace Belbeno.Oik.Web.ClientX.Components;

/// <summary>
/// Управление звуком на верхней панели.
/// </summary>
[Authorize]
public partial class TopPanelSoundWidget
{
    #region -- Fields ------------------------------------------------------------------------------

    private bool _isServiceActive;

    #endregion

    #region -- Properties --------------------------------------------------------------------------

    [Inject]
    private IInfrastructure Infrastructure { get; set; } = null!;

    [Inject]
    private ISoundService SoundService { get; set; } = null!;

    #endregion

    #region -- Base Members ------------------------------------------------------------------------

    /// <inheritdoc />
    protected override void OnInitialized()
    {
        // A disabled service counts as inactive, whatever its suspension state.
        if (SoundService.IsDisabled)
        {
            _isServiceActive = false;
            return;
        }

        Invalidate();
    }

    #endregion

    private void Invalidate()
    {
        _isServiceActive = !SoundService.IsSuspended;
    }

    private void ToggleSoundService()
    {
        if (SoundService.IsDisabled)
        {
            Infrastructure.ShowToastError(L.TopPanel__SoundWidget_IsDisabled);
        }
        else if (!SoundService.CanSuspend)
        {
            // When the service forbids suspension, the click only shows an error and both the
            // service and the flag stay as they are.
            Infrastructure.ShowToastError(L.TopPanel__SoundWidget_SuspensionIsDisabled);
        }
        else
        {
            // The choice is made from the stored flag; Invalidate then reads the state back from
            // the service, so the flag matches the service even if the call had no effect.
            if (_isServiceActive)
            {
                SoundService.Suspend();
            }
            else
            {
                SoundService.Resume();
            }

            Invalidate();
        }
    }
}
