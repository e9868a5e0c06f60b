/*
 * Settings dialog that exposes its settings object, a save-and-exit command and a modified flag.
 */
using System.Windows.Input;

namespace AppBaseNs.Interfaces
{
    public interface ISettingsDialogBase : IDialogDocument
    {
        object Settings { get; }
        ICommand SaveAndExitCommand { get; }
        bool IsModified { get; set; }
    }
}
