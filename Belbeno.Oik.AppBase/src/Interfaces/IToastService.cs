namespace AppBaseNs.Interfaces
{
    /// <summary>Short notices in the corner of the screen (Windows/ToastService*).</summary>
    public interface IToastService
    {
        void Show(object sender, string content, bool stayLonger = false);
        void ShowError(object sender, string content, bool stayLonger = true);
    }
}
