/*
 * A modal lock window keeps the workstation locked until the user passes a password check or logs
 * out. Execute creates the window, subscribes to the owner's state changes, shows it modally and
 * unsubscribes in a finally block. Minimizing the lock window also minimizes the application's
 * main window, and restoring the owner restores the lock window. Both exits lift the UI lock and
 * close the dialog with a true result, and logout then starts a re-login.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.Interfaces;
using AppBaseNs.TmServices;
using AppBaseNs.Ui;
using AppBaseNs.Ui.Dialogs;
using Telerik.Windows.Controls;

namespace AppBaseNs.Windows
{
    /// <summary>
    /// Окно блокировки рабочего места
    /// </summary>
    public partial class LockWindow
    {
        /// <summary>
        /// Blocks the caller until the window closes; the finally block removes the owner handler
        /// even if ShowDialog throws.
        /// </summary>
        public static void Execute()
        {
            var window = new LockWindow();
            window.Wire();
            try
            {
                window.ShowDialog();
            }
            finally
            {
                window.UnWire();
            }
        }

        public LockWindow()
        {
            InitializeComponent();
        }


        private void Wire()
        {
            // Owner must be set here, before ShowDialog, because UnWire and Owner_StateChanged
            // both read it.
            Owner = Application.Current.MainWindow;
            Owner.StateChanged += Owner_StateChanged;
        }

        private void UnWire()
        {
            Owner.StateChanged -= Owner_StateChanged;
        }

        private void Owner_StateChanged(object sender, EventArgs e)
        {
            // The lock window is restored only when the owner leaves the minimized state while the
            // lock window is still minimized, so both windows reappear together.
            if (Owner.WindowState != WindowState.Minimized && WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }
        }

        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);

            if (WindowState != WindowState.Minimized)
                return;

            DoMinimize();
        }

        private void DoMinimize()
        {
            var mainWindow = Infrastructure.Instance.MainWindow;
            mainWindow.WindowState = WindowState.Minimized;
            WindowState = WindowState.Minimized;
        }


        private async void UnlockButton_OnClick(object sender, RoutedEventArgs e)
        {
            var infr = Infrastructure.Instance;
            var model = infr.MakeDocumentByIoC<CheckPasswordViewModel>()
                .Prepare(infr);

            // A false result means the password dialog was dismissed, and the workstation stays
            // locked.
            if (!await infr.WindowModalService.ShowAsync(model, "Снятие блокировки рабочего места"))
                return;

            // Any result other than these two cases leaves the window open and locked.
            switch (model.Result)
            {
                case CheckPasswordResult.Success:
                    {
                        infr.UnlockUi();
                        DialogResult = true;
                        break;
                    }
                case CheckPasswordResult.LogoutRequested:
                    {
                        // ask to re-login
                        await Logout();
                        break;
                    }
            }
        }

        private async void LogoutButton_OnClick(object sender, RoutedEventArgs e)
        {
            await Logout();
        }

        private async Task Logout()
        {
            var infr = Infrastructure.Instance;
            if(!infr.IsSafeToCloseApplication(true))
                return;

            SqlConnectionState sqlState = infr.ServerService.SqlConnectionState;
            // A connection state other than Normal means data may not be saved, so the user must
            // confirm; declining keeps the lock.
            if (sqlState != SqlConnectionState.Normal)
            {
                if (!infr.WindowModalService.Confirm(new ConfirmDialogOptions
                    {
                        Title = "Выход из системы",
                        Content = $"Подтвердите выход из системы без сохранения данных{Environment.NewLine}{sqlState.ToText()}",
                        OkButtonContent = "Выйти из системы",
                    }))
                {
                    return;
                }
            }

            // The lock is lifted and the dialog result set before the re-login is awaited.
            infr.UnlockUi();
            DialogResult = true;
            await infr.ReLoginAsync();
        }
    }
}
