/*
 * Offers save, apply and remove commands for a RadGridView's settings, stored through
 * IsolatedStorageXxx.Instance under a file info obtained from a file id. Setup must run first,
 * because until it stores the grid and the file info every command returns at once. Each MEF
 * import gets its own instance, which is shown through GridToolsView.
 */
using System.ComponentModel.Composition;
using System.IO.IsolatedStorage;
using System.Windows.Input;
using AppBaseNs.Interfaces;
using Serilog;
using Telerik.Windows.Controls;
using Tin.Core.Commands;

namespace AppBaseNs.UiServices
{
    [ViewType(typeof(GridToolsView))]
    [Export(typeof(GridToolsVmXxx))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class GridToolsVmXxx : InnerScreenLight
    {
        private RadGridView _gridElement;
        private IsolatedStorageFileInfo _fileInfo;
        public RadGridView GridElement => _gridElement;
        public ICommand SaveCurrentSettingsCommand { get; }
        public ICommand ApplySavedSettingsCommand { get; }
        public ICommand RemoveSavedSettingsCommand { get; }

        [ImportingConstructor]
        public GridToolsVmXxx()
        {
            SaveCurrentSettingsCommand = new RelayCommand(
                _ =>
                {
                    if (_fileInfo == null) return;
                    // The success toast appears only when SaveToStorage returns true; a false
                    // result shows nothing. Command states are requeried in either case.
                    if (IsolatedStorageXxx.Instance.SaveToStorage(_gridElement, _fileInfo))
                        Infr.ToastService.Show(View, "Настройки сохранены", false);
                    System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                }
            );

            // Enabled only after Setup has set a file info and that file info reports that its
            // file exists.
            ApplySavedSettingsCommand = new RelayCommand(
                _ =>
                {
                    if (_fileInfo == null) return;
                    IsolatedStorageXxx.Instance.LoadFromStorage(_gridElement, _fileInfo);
                },
                _ => _fileInfo != null && _fileInfo.IsFileExists
            );

            RemoveSavedSettingsCommand = new RelayCommand(
                _ =>
                {
                    if (_fileInfo == null) return;
                    // As with saving, a false result from DeleteFromStorage shows no message.
                    // Requerying afterwards disables Apply and Remove once the file is gone.
                    if (IsolatedStorageXxx.Instance.DeleteFromStorage(_fileInfo))
                        Infr.ToastService.Show(View, "Настройки удалены", false);
                    System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                },
                _ => _fileInfo != null && _fileInfo.IsFileExists
            );
        }

        public void Setup(RadGridView gridElement, string fileId)
        {
            // Returns on an empty id, on any call after the first successful one, or on a null
            // grid, checked in that order. EnsureFileInfo is reached only when all three checks
            // pass.
            if (string.IsNullOrEmpty(fileId)) return;
            if (_gridElement != null) return;
            if (gridElement == null) return;

            var fileInfo = IsolatedStorageXxx.Instance.EnsureFileInfo(fileId);
            _gridElement = gridElement;
            _fileInfo = fileInfo;
            // Requeries command states, because Apply and Remove depend on the file info just set.
            NotifyOfPropertyChange(() => GridElement);
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }
    }
}
