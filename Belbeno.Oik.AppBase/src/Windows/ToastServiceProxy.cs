/*
 * Acts as the IToastService that callers use. It builds three concrete services once and forwards
 * every call to the one chosen by GetRequiredService from the current user settings. The settings
 * lookup tolerates a missing Infrastructure or DataContext by passing null. The selection returns
 * the desktop-alert service for any settings value.
 */
using System.Windows;
using System.Windows.Controls;
using AppBaseNs.Interfaces;
using AppBaseNs.DataServices;
using AppBaseNs.InfrastructureNs;

namespace AppBaseNs.Windows;

public class ToastServiceProxy : IToastService
{
    private readonly IToastService _toastServiceRadDesktopAlert;

    private readonly IToastService _toastServiceLinuxNotifySend;

    private readonly IToastService _toastServiceEmpty;

    public ToastServiceProxy()
    {
        _toastServiceRadDesktopAlert = new ToastServiceRadDesktopAlert();
        _toastServiceLinuxNotifySend = new ToastServiceLinuxNotifySend();
        _toastServiceEmpty = new ToastServiceEmpty();
    }

    public virtual void ShowError(object sender, string content, bool stayLonger = true)
    {
        GetRequiredService(Infrastructure.Instance?.DataContext?.GetUserSettings()).ShowError(sender, content, stayLonger);
    }

    public virtual void Show(object sender, string content, bool stayLonger = false)
    {
        GetRequiredService(Infrastructure.Instance?.DataContext?.GetUserSettings()).Show(sender, content, stayLonger);
    }

    /// <summary>
    /// Accepts null settings, so it must return a service even before user settings are available.
    /// </summary>
    private IToastService GetRequiredService(UserSettingsDto? userSettings)
    {
        return _toastServiceRadDesktopAlert;
    }
}
