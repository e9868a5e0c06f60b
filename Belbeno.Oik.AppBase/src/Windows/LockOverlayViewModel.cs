/*
 * Drives the overlay that covers a locked workstation. IsVisible mirrors Infrastructure.IsUiLocked
 * by forwarding that property's change notification. Unlock shows a password dialog. A successful
 * check releases the lock, and a logout request passes control to Logout. Logout checks that the
 * application can close, asks for confirmation when the SQL connection is not Normal, then unlocks
 * and re-logs in. Each action has its own in-progress flag, so repeated clicks while it awaits are
 * ignored, and any failure is logged and shown as an error toast.
 */
using System;
using System.Threading.Tasks;
using AppBaseNs;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.Interfaces;
using AppBaseNs.TmServices;
using AppBaseNs.Ui.Dialogs;
using Caliburn.Micro;
using Serilog;
using Tin.Core.Commands;

namespace AppBaseNs.Windows {
    public class LockOverlayViewModel : PropertyChangedBase {
        private readonly Infrastructure _infr;
        private bool _isLogoutInProgress;
        private bool _isUnlockInProgress;

        public LockOverlayViewModel(Infrastructure infr) {
            _infr = infr ?? throw new ArgumentNullException(nameof(infr));

            // IsVisible has no backing field, so this forwarding is how the view learns that the
            // lock state changed.
            _infr.PropertyChanged += OnInfrastructurePropertyChanged;

            // Unlock and Logout catch their own exceptions, so the awaited tasks complete without
            // faulting.
            UnlockCommand = new RelayCommand(async _ => await Unlock());
            LogoutCommand = new RelayCommand(async _ => await Logout());
        }

        public System.Windows.Input.ICommand UnlockCommand { get; }
        public System.Windows.Input.ICommand LogoutCommand { get; }

        public bool IsVisible => _infr.IsUiLocked;

        private void OnInfrastructurePropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) {
            if (e.PropertyName == nameof(Infrastructure.IsUiLocked)) {
                NotifyOfPropertyChange(nameof(IsVisible));
            }
        }

        private async Task Unlock() {
            if (_isUnlockInProgress) {
                return;
            }

            // The flag is set before the first await and cleared in finally, so a second click
            // while the dialog is open returns immediately.
            _isUnlockInProgress = true;

            try {
                var checkPasswordCmd = _infr
                    .MakeDocumentByIoC<CheckPasswordViewModel>()
                    .Prepare(_infr);
                // A false result means the dialog was dismissed, and the workstation stays locked.
                if (!await _infr.WindowModalService.ShowAsync(checkPasswordCmd, "Снятие блокировки рабочего места")) {
                    return;
                }

                // Result values other than these two do nothing, leaving the lock in place.
                switch (checkPasswordCmd.Result) {
                    case CheckPasswordResult.Success:
                        _infr.UnlockUi();
                        break;
                    case CheckPasswordResult.LogoutRequested:
                        // The unlock flag stays set throughout, and Logout's own flag guards it
                        // separately.
                        await Logout();
                        break;
                }
            } catch (Exception ex) {
                Log.Error(ex, "Не удалось снять блокировку рабочего места");
                _infr.ToastService.ShowError(this, "Не удалось снять блокировку рабочего места", true);
            } finally {
                _isUnlockInProgress = false;
            }
        }

        private async Task Logout() {
            if (_isLogoutInProgress) {
                return;
            }

            _isLogoutInProgress = true;

            try {
                // If closing is not safe, logout stops here and the lock remains.
                if (!_infr.IsSafeToCloseApplication(true)) {
                    return;
                }

                var sqlState = _infr.ServerService.SqlConnectionState;
                // Any state other than Normal, not only a lost connection, triggers the prompt,
                // whose text ends with that state's description.
                if (sqlState != SqlConnectionState.Normal) {
                    if (!_infr.WindowModalService.Confirm(new ConfirmDialogOptions {
                            Title = "Выход из системы",
                            Content = "Подтвердите выход из системы без сохранения данных" + Environment.NewLine + sqlState.ToText(),
                            OkButtonContent = "Выйти из системы"
                        })) {
                        return;
                    }
                }

                // The lock is released before re-login starts, so it stays cleared even if
                // ReLoginAsync then throws.
                _infr.UnlockUi();
                await _infr.ReLoginAsync();
            } catch (Exception ex) {
                Log.Error(ex, "Не удалось выйти из системы");
                _infr.ToastService.ShowError(this, "Не удалось выйти из системы", true);
            } finally {
                _isLogoutInProgress = false;
            }
        }
    }
}
