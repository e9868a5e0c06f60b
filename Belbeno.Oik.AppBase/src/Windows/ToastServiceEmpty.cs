using AppBaseNs.Interfaces;

namespace AppBaseNs.Windows;

/// <summary>The toast service that shows nothing, for users who turned the toasts off.</summary>
public class ToastServiceEmpty : IToastService
{
    public void Show(object sender, string content, bool stayLonger = false)
    {
    }

    public void ShowError(object sender, string content, bool stayLonger = true)
    {
    }
}
