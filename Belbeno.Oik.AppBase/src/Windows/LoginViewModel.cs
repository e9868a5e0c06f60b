/*
 * Drives the login dialog. It collects the server names, the user and either a password or a
 * smart-card certificate, connects through LoginService, and closes the screen with true on
 * success. The server, user and smart-card-mode properties read and write the LoginInfo instance
 * that the service exposes, so what the view edits is what TryConnect uses and what
 * SaveLoginSettings stores. IsLoginUnderWay and IsSmartCardReadUnderWay gate the login,
 * mode-toggle and certificate-refresh commands, and their setters make WPF re-query CanExecute.
 * Switching smart-card mode and logging in both call into _view, so the view must be loaded first.
 * Closing the screen disposes the service.
 */
using AppBaseNs.Ui.Dialogs;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.Interfaces;
using Caliburn.Micro;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Runtime;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Tin.Core;
using Tin.Core.Commands;

namespace AppBaseNs.Windows
{
    /// <summary>
    /// Exported to MEF as a non-shared part, so each resolution gets a fresh instance with its own
    /// LoginService and LoginInfo.
    /// </summary>
    [ViewType(typeof(LoginView))]
    [Export(typeof(LoginViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class LoginViewModel : SyncScreen
    {
        private readonly Infrastructure _infr;
        /// <summary>
        /// Not readonly because OnDeactivate disposes it and sets it to null when the screen
        /// closes.
        /// </summary>
        private LoginService _loginService;
        /// <summary>
        /// The service's own LoginInfo object, so the bound properties below write directly into
        /// the data the service connects with.
        /// </summary>
        private readonly LoginInfo _loginInfo;
        private LoginView _view;
        private string _errorMessage;
        private bool _isLoginUnderWay;
        private bool _isSmartCardReadUnderWay;
#pragma warning disable IDE0079 // Remove unnecessary suppression
#pragma warning disable MA0093 // Bug in Roslyn analyzer
        /// <summary>
        /// Compared by reference in its setter, so an equal but distinct certificate object still
        /// counts as a change.
        /// </summary>
        private Pkcs11Certificate? _selectedCertificate;
#pragma warning restore MA0093 // Bug in Roslyn analyzer
#pragma warning restore IDE0079 // Remove unnecessary suppression

        public ICommand ToggleSmartCardModeCommand { get; }
        public ICommand UpdateSmartCardCertificatesCommand { get; }
        public ICommand LoginCommand { get; }
        public ICommand ExitCommand { get; }
        /// <summary>
        /// Shared by every item in both server lists; the item's CommandType decides which input
        /// field receives its text.
        /// </summary>
        private ICommand ContextCommand { get; }
        public List<CustomCommandItem> MainServerList { get; } = new List<CustomCommandItem>();
        public List<CustomCommandItem> BackupServerList { get; } = new List<CustomCommandItem>();
        /// <summary>
        /// Cleared and refilled on every smart-card read.
        /// </summary>
        public BindableCollection<Pkcs11Certificate> Certificates { get; } = new();

        public LoginViewModel()
        {
            DisplayName = "Регистрация";
            _infr = Infrastructure.Instance;
            _loginService = new LoginService(_infr);
            _loginInfo = _loginService.LoginInfo;

            AppBuildVersion = _infr.AppBuildVersion.ToString();
            // Any stage other than Dev, Alpha or Beta maps to a single space.
            AppStageString = _infr.AppStage switch
            {
                AppStage.Dev => "Версия для разработчиков",
                AppStage.Alpha => "Альфа-версия для тестирования",
                AppStage.Beta => "Бета-версия для тестирования",
                _ => " "
            };

            // The toggle, refresh and login commands share one guard: they are disabled while a
            // login or a certificate read is running. The exit command has no guard, so it stays
            // available.
            ToggleSmartCardModeCommand = new RelayCommand(_ => IsSmartCardMode = !IsSmartCardMode,
                _ => !IsLoginUnderWay && !IsSmartCardReadUnderWay);
            UpdateSmartCardCertificatesCommand = new RelayCommand(_ => UpdateSmartCardCertificates(),
                _ => !IsLoginUnderWay && !IsSmartCardReadUnderWay);
            LoginCommand = new RelayCommand(_ => TryLogin(), _ => !IsLoginUnderWay && !IsSmartCardReadUnderWay);
            ExitCommand = new RelayCommand(_ => DoExit());

            // Copies the chosen history entry into the main or backup server input. Other command
            // types only close the popups, and the null check covers a call before the view is
            // loaded.
            ContextCommand = RelayCommand.Create<CustomCommandItem>(item =>
            {
                switch (item.CommandType)
                {
                    case CustomCommandType.ApplyMainServer:
                        MainServerInput = item.Text;
                        break;
                    case CustomCommandType.ApplyBackupServer:
                        BackupServerInput = item.Text;
                        break;
                }

                _view?.ClosePopups();
            });

            // A null list leaves MainServerList empty, so IsMainServerList is false.
            var list = _infr.TryGetInputList(InputApplication.MainServer);
            if (list != null)
            {
                foreach (var ss in list)
                {
                    MainServerList.Add(new CustomCommandItem(CustomCommandType.ApplyMainServer)
                    {
                        Text = ss,
                        Command = ContextCommand
                    });
                }
            }

            list = _infr.TryGetInputList(InputApplication.BackupServer);
            if (list != null)
            {
                foreach (var ss in list)
                {
                    BackupServerList.Add(new CustomCommandItem(CustomCommandType.ApplyBackupServer)
                    {
                        Text = ss,
                        Command = ContextCommand
                    });
                }
            }
        }

        /// <summary>
        /// Stores the view first, because the smart-card handling and the password calls below all
        /// go through _view.
        /// </summary>
        protected override void OnViewLoaded(object view)
        {
            _view = view as LoginView;
            // Throws when the loaded view is not a LoginView.
            ArgumentNullException.ThrowIfNull(_view, nameof(LoginView));
            Log.Information("Login window ready");

            // If LoginInfo already starts in smart-card mode, no setter call has triggered the
            // certificate read, so it runs here once the view exists.
            if (IsSmartCardMode)
                OnSmartCardModeChanged();

            // Prefills the password box from the loading context's P1, which may be null.
            _view.SetPassword(_infr?.AppLoadingContext?.P1);
            _view.SetFocus();

            base.OnViewLoaded(view);

            // Auto-logon runs only on the initial login, with the context's IsAutoLogon flag set,
            // and with P1, AutoUser and AutoMainServer all non-empty. AutoBackupServer may be
            // empty.
            if (!IsInitialLogin)
                return;

            var ctx = _infr?.AppLoadingContext;
            if (ctx is not { IsAutoLogon: true })
                return;

            string p1 = ctx.P1;
            if (string.IsNullOrEmpty(p1) || string.IsNullOrEmpty(ctx.AutoUser) ||
                string.IsNullOrEmpty(ctx.AutoMainServer))
                return;

            _view.SetPassword(p1);
            User = ctx.AutoUser;
            MainServerInput = ctx.AutoMainServer;
            BackupServerInput = ctx.AutoBackupServer;
            TryLogin();
        }

        /// <summary>
        /// Set by the code that opens the dialog; only true allows the auto-logon path in
        /// OnViewLoaded.
        /// </summary>
        public bool IsInitialLogin { get; set; }
        public string AppStageString { get; }
        public string AppBuildVersion { get; }
        public bool IsMainServerList => MainServerList.Count != 0;
        public bool IsBackupServerList => BackupServerList.Count != 0;

        /// <summary>
        /// Like User and BackupServerInput, this writes straight into LoginInfo and raises no
        /// notification when the value is unchanged.
        /// </summary>
        public string MainServerInput
        {
            get { return _loginInfo.MainServerInput; }
            set
            {
                if (_loginInfo.MainServerInput == value)
                    return;

                _loginInfo.MainServerInput = value;
                NotifyOfPropertyChange(() => MainServerInput);
            }
        }

        public string BackupServerInput
        {
            get { return _loginInfo.BackupServerInput; }
            set
            {
                if (_loginInfo.BackupServerInput == value)
                    return;

                _loginInfo.BackupServerInput = value;
                NotifyOfPropertyChange(() => BackupServerInput);
            }
        }

        public string User
        {
            get { return _loginInfo.User; }
            set
            {
                if (_loginInfo.User == value)
                    return;

                _loginInfo.User = value;
                NotifyOfPropertyChange(() => User);
            }
        }

        /// <summary>
        /// A real change also clears the error and the password, and in smart-card mode starts
        /// reading certificates, so it must not be set before the view is loaded.
        /// </summary>
        public bool IsSmartCardMode
        {
            get { return _loginInfo.IsSmartCardMode; }
            set
            {
                if (_loginInfo.IsSmartCardMode == value)
                    return;

                _loginInfo.IsSmartCardMode = value;
                NotifyOfPropertyChange(() => IsSmartCardMode);
                OnSmartCardModeChanged();
            }
        }

        public string? ErrorMessage
        {
            get { return _errorMessage; }
            set { this.SetPropertyValue(ref _errorMessage, value); }
        }

        /// <summary>
        /// Invalidating the requery makes the command-bound buttons re-evaluate CanExecute now
        /// rather than on the next input event.
        /// </summary>
        public bool IsLoginUnderWay
        {
            get { return _isLoginUnderWay; }
            set
            {
                this.SetPropertyValue(ref _isLoginUnderWay, value);
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public bool IsSmartCardReadUnderWay
        {
            get { return _isSmartCardReadUnderWay; }
            set
            {
                this.SetPropertyValue(ref _isSmartCardReadUnderWay, value);
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Refresh raises change notifications for all properties, so IsPinEnabled, IsBioEnabled
        /// and the labels that derive from the certificate update too.
        /// </summary>
        public Pkcs11Certificate? SelectedCertificate
        {
            get { return _selectedCertificate; }
            set
            {
                if (ReferenceEquals(_selectedCertificate, value))
                    return;

                _selectedCertificate = value;
                Refresh();
            }
        }

        /// <summary>
        /// Relies on the enum order: any state above Disabled counts as enabled, and a missing
        /// certificate counts as Disabled.
        /// </summary>
        public bool IsPinEnabled => (SelectedCertificate?.PinAttr ?? TmPasswordState.Disabled) > TmPasswordState.Disabled;
        public bool IsBioEnabled => (SelectedCertificate?.BioAttr ?? TmPasswordState.Disabled) > TmPasswordState.Disabled;

        /// <summary>
        /// Always visible in password mode. In smart-card mode it is shown only for PIN without
        /// biometrics; for example, PIN and Bio both enabled hides it.
        /// </summary>
        public bool IsPasswordOrPinVisible => !IsSmartCardMode || (IsPinEnabled && !IsBioEnabled);

        public string UserOrCertificateLabel => IsSmartCardMode ? "Сертификат смарт-карты" : "Пользователь";
        /// <summary>
        /// In smart-card mode the label is empty during a read or with no certificate, and
        /// biometrics takes precedence over PIN when both are enabled.
        /// </summary>
        public string PasswordOrPinLabel => IsSmartCardMode
            ? IsSmartCardReadUnderWay ? ""
            : SelectedCertificate == null ? ""
            : IsBioEnabled ? "Вход по биометрии" : IsPinEnabled ? "Вход по PIN-коду" : "Вход разрешен"
            : "Пароль";

        public string LoginUnderWayMessage => IsSmartCardMode && IsBioEnabled
            ? "Соединение с сервером, можете приложить палец к токену..."
            : "Соединение с сервером, ждите...";
       

        #region Helper Methods

        /// <summary>
        /// Uses _view without a null check, so it may run only after OnViewLoaded has stored the
        /// view.
        /// </summary>
        private void OnSmartCardModeChanged()
        {
            ErrorMessage = null;
            _view.ClearPassword();

            if (IsSmartCardMode)
                UpdateSmartCardCertificates();

            Refresh();
        }

        /// <summary>
        /// Runs as async void on the UI thread. The busy flag is set first so the guarded commands
        /// disable, and the short delay hands control back to the dispatcher so the cleared list
        /// can render before enumeration starts.
        /// </summary>
        private async void UpdateSmartCardCertificates()
        {
            IsSmartCardReadUnderWay = true;
            ErrorMessage = null;
            Refresh();

            Certificates.Clear();
            SelectedCertificate = null;
            await Task.Delay(100);

            var list = new List<Pkcs11Certificate>();

            try
            {
                // Обнаружение устройств может занять достаточно времени, использую Task.Run
                list.AddRange(await Task.Run(Pkcs11.GetAvailableCertificates));
                // Turns an empty result into an exception so it takes the same logging and
                // error-message path as a device failure.
                if (list.Count == 0)
                    throw new Exception("Данные смарт-карты не найдены, возможно токен не подключен");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Ошибка чтения данных смарт-карты");
                // Messages ending in "(bad config)" are replaced with a hint that smart-card
                // support is not configured; all others are shown as they are.
                if (ex.Message.EndsWith("(bad config)"))
                    ErrorMessage = "Ошибка, возможно поддержка смарт-карт не настроена на данном АРМ. Обратитесь к администратору комплекса";
                else
                    ErrorMessage = ex.Message;
            }

            // After a failure the list is empty, so nothing is selected. Otherwise the certificate
            // whose Name equals User wins, else the first one: with certificates A and B and User
            // B, B is chosen; with User C, A is chosen.
            Certificates.AddRange(list);
            SelectedCertificate = list.FirstOrDefault(c => c.Name == User) ?? list.FirstOrDefault();
            IsSmartCardReadUnderWay = false;
            Refresh();
        }

        /// <summary>
        /// Runs as async void from the login command or from auto-logon. The main server is checked
        /// before anything touches the service.
        /// </summary>
        private async void TryLogin()
        {
            if (string.IsNullOrEmpty(_loginInfo.MainServerInput))
            {
                ErrorMessage = "Не указано имя сервера для соединения";
                return;
            }

            if (IsSmartCardMode)
            {
                // In smart-card mode the selected certificate's name becomes the user name,
                // overwriting any typed user.
                User = SelectedCertificate?.Name;
                if (string.IsNullOrEmpty(User))
                {
                    ErrorMessage = "Не выбран сертификат смарт-карты";
                    return;
                }
            }

            // Drops any previous connection before passing the contents of the password box, which
            // holds the PIN in smart-card mode, to the service.
            _loginService.Disconnect();
            _loginService.SetUserCredentials(_view.GetPassword());

            IsLoginUnderWay = true;
            ErrorMessage = null;
            // Yields to the dispatcher so the busy state is shown before the connection attempt.
            await Task.Delay(100);

            var (loginResult, loginMessage) = await _loginService.TryConnect();

            // save "remember me" items for login dialog
            _infr.SaveLoginSettings(_loginInfo, loginResult == LoginResult.Ok);

            // Cleared before the result is handled, so the commands are enabled again while any
            // password-change dialogs are open.
            IsLoginUnderWay = false;
            switch (loginResult)
            {
                case LoginResult.Ok:
                {
                    // проверим надо ли поменять пароль пользователя
                    switch (Tms.CheckIfPasswordNeedsChange(_loginService.TmCid))
                    {
                        // все хорошо
                        case TmPasswordNeedsChangeResult.No:
                        // Unknown results are grouped with No, so they count as no change needed.
                        default:

                            #region Кормление собаки

                            // With this feature enabled, the entered password is encoded with a
                            // fresh random key, and both the key and the encoded bytes are kept in
                            // static Infrastructure fields.
                            if (JoFeature.CustomizedCallCimGenerator.IsEnabled)
                            {
                                var validPassword = _view.GetPassword();

                                var cb = new ChunkedBytes(Encoding.UTF8.GetBytes(validPassword));
                                var key = Guid.NewGuid().ToByteArray();
                                cb.Encode(key);
                                Infrastructure.XzKey = key;
                                Infrastructure.XzBytes = cb;
                            }

                            #endregion

                            // Only this branch closes the dialog with true; the other
                            // password-check results keep it open.
                            _view.ClearPassword();
                            _loginService.Ok();
                            TryClose(true);

                            break;

                        // ошибка в сервере
                        case TmPasswordNeedsChangeResult.Error:

                            await _infr.WindowModalService.AlertAsync(
                                "Ошибка установки соединения с сервером для проверки пароля");
                            break;

                        // сбой аутентификации
                        case TmPasswordNeedsChangeResult.Failed:

                            await _infr.WindowModalService.AlertAsync(
                                "Необходимо сменить пароль. Обратитесь к администратору");
                            break;

                        // The change form reopens after each failed change until a change succeeds
                        // or ShowAsync returns false. Even after a successful change the dialog
                        // stays open, and the user must log in again with the new password.
                        case TmPasswordNeedsChangeResult.Yes:
                        {
                            // открывать форму в цикле, пока не будет пароль успешно изменен

                            while (true)
                            {
                                var chpdoc = _infr.MakeDocumentByIoC<ChangePasswordViewModel>();

                                // форма передачи пароля
                                if (!await _infr.WindowModalService.ShowAsync(chpdoc, "Требуется смена пароля"))
                                    break;

                                (var changeSuccess, string? ss) =
                                    Tms.ChangeUserPassword(_loginService.TmCid, _loginInfo.User, chpdoc.Password);
                                if (changeSuccess)
                                {
                                    await _infr.WindowModalService.AlertAsync(
                                        "Пароль успешно изменен. Введите новый пароль для входа");
                                    _view.ClearPassword();
                                    _view.SetFocus();
                                    break;
                                }

                                // произошла ошибка при смене пароля
                                await _infr.WindowModalService.AlertAsync("Ошибка: " + ss);
                            }
                        }

                            break;
                    }
                }

                    // Returning here means the error-message switch below never touches
                    // ErrorMessage after a successful connection.
                    return;

                case LoginResult.MissingMainServerInput:
                    ErrorMessage = "Не указано имя сервера для соединения";
                    break;
                case LoginResult.TmsConnectFailed:
                    ErrorMessage = "Соединение с сервером не установлено: " + loginMessage;
                    break;
                case LoginResult.RbsConnectFailed:
                    ErrorMessage = "Соединение с сервером статических данных не установлено: " + loginMessage;
                    break;
                case LoginResult.NoUserInfo:
                    ErrorMessage = "Не заданы дополнительные права пользователя";
                    break;
                case LoginResult.ServerLicenseExpired:
                    ErrorMessage = "Лицензионный файл запрещает использование данной версии клиента: " + loginMessage;
                    break;
                case LoginResult.ServerIsInPassiveMode:
                    ErrorMessage = "Работа клиента невозможна, сервер находится в пассивном режиме";
                    break;
                case LoginResult.Client10LicenseMissing:
                    ErrorMessage = "Лицензионный файл запрещает использование ПО Клиент10";
                    break;
                case LoginResult.WindowsLicenseMissing:
                    ErrorMessage = "Лицензионный файл запрещает использование ПО в ОС Windows";
                    break;
                case LoginResult.LinuxLicenseMissing:
                    ErrorMessage = "Лицензионный файл запрещает использование ПО в ОС Linux";
                    break;
                case LoginResult.NoSqlRedirector:
                    ErrorMessage = "Редиректор на базу данных не открыт: " + loginMessage;
                    break;
                case LoginResult.NoSqlConnection:
                    ErrorMessage = "Соединение с базой данных не установлено";
                    break;
                case LoginResult.NoSqlMigrations:
                    ErrorMessage = "Отсутствует информации о версии базы данных";
                    break;
                case LoginResult.OutOfDateSqlMigrations:
                    ErrorMessage = "Работа текущей версии клиента невозможна, требуется обновление версии базы данных";
                    break;
                case LoginResult.NoSqlForeignData:
                    ErrorMessage = "База данных не может установить связь с сервером";
                    break;
                // Results without their own case show the service message, or a generic error when
                // it is null.
                default:
                    ErrorMessage = loginMessage ?? "Ошибка";
                    break;
            }
        }


        private void DoExit()
        {
            TryClose(false);
        }

        /// <summary>
        /// Disposes the service only when the screen is actually closing. Setting the field to null
        /// keeps a later close from disposing it a second time.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            if (close)
            {
                // Для нормального завершения соединения
                if (_loginService != null)
                {
                    _loginService.Dispose();
                    _loginService = null;
                }
            }

            base.OnDeactivate(close);
        }
        #endregion
    }


    /// <summary>
    /// The history entry behind each server popup item. Text is both shown and applied, and
    /// CommandType, set only through the internal constructor, picks the target input.
    /// </summary>
    public class CustomCommandItem
    {
        internal CustomCommandItem(CustomCommandType commandType) { CommandType = commandType; }
        public string Text { get; set; }
        public ICommand Command { get; set; }
        internal CustomCommandType CommandType { get; }
    }
}
