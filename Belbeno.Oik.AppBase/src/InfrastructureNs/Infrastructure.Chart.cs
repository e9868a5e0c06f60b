/*
 * Asks the user for a folder through the system folder dialog and reports whether one was chosen.
 */
namespace AppBaseNs.InfrastructureNs
{
    public abstract partial class Infrastructure
    {
        public bool TryGetFolderPath(out string folderPath)
        {
            var dialog = new Microsoft.Win32.OpenFolderDialog();
            // ShowDialog returns a nullable bool, so only an explicit true fills folderPath;
            // otherwise it stays null.
            folderPath = dialog.ShowDialog() == true ? dialog.FolderName : null;
            return folderPath != null;
        }
    }
}
