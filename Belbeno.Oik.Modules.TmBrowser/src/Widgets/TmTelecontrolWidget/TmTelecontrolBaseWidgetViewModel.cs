/*
 * Shared logic for telecontrol widgets that send an on or off command to one status signal. A key
 * typed into the widget is accepted only if it addresses a status signal, which then becomes
 * TmStatus. Settings arrive through a configuration provider or at initialization and drive the
 * caption and font size. Running the widget calls Telecontrol, which checks the address and
 * settings and refreshes the signal. It then picks a target state and goes through validation,
 * script conditions, optional confirmation and any password prompts before showing the outcome.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Telerik.Windows.Controls;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.DataPresentation;

namespace Belbeno.Oik.Modules.TmBrowser.Widgets.TmTelecontrolWidget
{
    public abstract class TmTelecontrolBaseWidgetViewModel : LightDocument
    {
        private readonly IInfrastructure _infr;
        private readonly IOikDataApi _api;
        private readonly ITmTelecontrolService _tmTelecontrolService;

        public override DocIdUsageFlags DocIdUsageFlags { get { return DocIdUsageFlags.KeyInput; } }

        public override KeyInputMethod DocIdInputMethod { get { return KeyInputMethod.KeyInput; } }

        /// <summary>
        /// This is the signal that commands target. It stays null until a valid status key is
        /// accepted, and Telecontrol refuses to run while it is null.
        /// </summary>
        private TmStatus tmStatus;
        public TmStatus TmStatus
        {
            get { return tmStatus; }
            set
            {
                if (tmStatus == value)
                    return;

                tmStatus = value;
                OnPropertyChanged(() => TmStatus);
            }
        }

        private TmTelecontrolWidgetSettings config;
        public TmTelecontrolWidgetSettings Config
        {
            get { return config; }
            set
            {
                if (Equals(config, value))
                    return;

                config = value;
                // ConfigCustomCaption is derived from Config, so its bindings are notified too.
                OnPropertyChanged(() => ConfigCustomCaption);
                OnPropertyChanged(() => Config);
            }
        }

        public string ConfigCustomCaption
        {
            // Falls back to the default caption when there is no config or the custom caption is
            // null, empty or whitespace.
            get { return string.IsNullOrWhiteSpace(Config?.CustomCaption) ? "ТУ" : Config.CustomCaption; }
        }

        private int configFontSize;
        public int ConfigFontSize
        {
            get { return configFontSize; }
            private set
            {
                if (Equals(configFontSize, value))
                    return;

                configFontSize = value;
                OnPropertyChanged(() => ConfigFontSize);
            }
        }

        public override Cursor Cursor => Cursors.Hand;

        [ImportingConstructor]
        protected TmTelecontrolBaseWidgetViewModel(IInfrastructure infr, IOikDataApi api, ITmTelecontrolService tmTelecontrolService)
        {
            _infr = infr;
            _api = api;
            _tmTelecontrolService = tmTelecontrolService;

            // Whenever the configuration instance is replaced, Config is swapped and the font size
            // recomputed, so both follow the new settings.
            AddConfigurationProvider<TmTelecontrolWidgetSettings>(DataObjectEditMethod.OverwriteAll)
                .SetOnReplaceInstance((p, config, payload) =>
                {
                    Config = config;
                    UpdateConfigProperties();
                });
        }

        protected override void OnInitialize()
    {
        // Let's initialize the configuration to the document.
        Config = TryGetConfiguration<TmTelecontrolWidgetSettings>();
        // The font size is derived from Config, so it must be refreshed after Config is assigned.
        UpdateConfigProperties();
    }

        protected override async Task<bool> CanChangeDocIdAsync(VarKey newId, object documentContext)
        {
            // Only a non-null key that parses as a TMA address of Status type is accepted; any
            // other key returns false.
            if (VarKey.IsNull(newId) || !newId.TryAsTma(out TmaStruct tma) || tma.Type != TmaType.Status)
                return false;

            // The status is built from the address's Ch, Rtu and Point parts. Its tag properties
            // and class data are loaded before the change is accepted.
            TmStatus = new TmStatus(tma.Ch, tma.Rtu, tma.Point);

            await _api.UpdateTagPropertiesAndClassData(TmStatus);

            return true;
        }

        // Here you can finally run the actual widget.
        protected override void ExecuteCoreMain(object parameter)
        {
            Telecontrol();
        }

        private async void Telecontrol()
        {
            #region PreChecks
            if (TmStatus == null)
            {
                ShowToastError("Невозможно подать команду, адрес сигнала не задан");
                return;
            }

            if (Config == null)
            {
                ShowToastError("Невозможно подать команду, ошибка конфигурации виджета");
                return;
            }

            //при открытии документа значения TmValue может не быть, поэтому лучше обновить
            await _api.UpdateStatus(TmStatus);
            
            int explicitNewStatus;
            switch (Config.TelecontrolCommand)
            {
                case TmTelecontrolWidgetCommand.Auto:
                    // Auto toggles the signal: one currently off gets target 1, and any other
                    // state gets 0. That is why the status is refreshed just before this.
                    explicitNewStatus = TmStatus.IsOff ? 1 : 0;
                    break;

                case TmTelecontrolWidgetCommand.On:
                    explicitNewStatus = 1;
                    break;

                case TmTelecontrolWidgetCommand.Off:
                    explicitNewStatus = 0;
                    break;

                // An unrecognized command value ends the method without any message.
                default:
                    return;
            }

            // Validation runs before the script check, so a rejected signal never reaches script
            // evaluation.
            if (!ValidateTelecontrol())
                return;

            var (scriptResult, scriptConditions) =
                await _tmTelecontrolService.CheckScriptExplicitly(TmStatus, explicitNewStatus);

            if (!scriptResult)
            {
                // Builds an alert that lists each returned condition on its own line, marked ✓ if
                // met and ✘ if not. A null list leaves only the heading.
                var confirmationMessage = "Выдача ТУ запрещена следующими условиями:\n";
                scriptConditions?.ForEach(
                    c => confirmationMessage +=
                        $"\n{(c.IsConditionMet ? "✓" : "✘")}   {c.Text}");
                GetGlobalModalService().Alert(confirmationMessage);
                return;
            }

            #endregion

            #region Confirmations

            if (Config.RequireConfirmation)
            {
                // The prompt shows the signal's on or off command caption for the chosen target,
                // followed by the signal name.
                if (!GetGlobalModalService().Confirm($"{(explicitNewStatus == 1 ? TmStatus.CaptionCommandOn : TmStatus.CaptionCommandOff)} {TmStatus.Name}?", "Подать команду"))
                    return;
            }

            TmTelecontrolResult result;

            result = await _tmTelecontrolService.ExecuteExplicitly(TmStatus, explicitNewStatus, false);

            // Each password round resends the command, and the loop ends on any other result. If
            // the prompt returns false, the method returns without sending.
            while (result == TmTelecontrolResult.PasswordRequired)
            {
                var password = string.Empty;
                if (!await GetGlobalModalService().TryPromptPasswordAsync(result =>
                    {
                        password = result;
                    }, "Введите пароль для выполнения команды ТУ", "Подать команду с паролем"))
                    return;

                await _tmTelecontrolService.InputTelecontrolPassword(password);

                result = await _tmTelecontrolService.ExecuteExplicitly(TmStatus, explicitNewStatus, false);
            }

            // Any result other than Success is shown with its description text.
            if (result == TmTelecontrolResult.Success)
                ShowToast("Команда выдана");
            else
                ShowToastError("Ошибка команды: " + result.GetDescription());
            #endregion
        }

        /// <summary>
        /// Checks whether telecontrol is possible for the current signal
        /// </summary>
        /// <returns>Is telecontrol allowed prior user confirmation?</returns>
        private bool ValidateTelecontrol()
        {
            // Three validation outcomes are reported as errors and block the command; every other
            // outcome allows it.
            var validationResult = _tmTelecontrolService.Validate(TmStatus);

            switch (validationResult)
            {
                case TmTelecontrolValidationResult.MissingTitInformation:
                    ShowToastError("Для данного сигнала не определено телеуправление");
                    return false;

                case TmTelecontrolValidationResult.Unauthorized:
                    ShowToastError("Недостаточно прав для телеуправления");
                    return false;

                case TmTelecontrolValidationResult.Off:
                    ShowToastError("Телеуправление невозможно — нет достоверной информации о положении");
                    return false;

                default:
                    return true;
            }
        }

        protected virtual void UpdateConfigProperties()
        {
            // Maps the configured size to points: Auto gives 18, M 14, S 10. Any other value,
            // including a null Config, gives 12.
            ConfigFontSize = Config?.FontSize switch
            {
                TmTagWidgetFontSize.Auto => 18,
                TmTagWidgetFontSize.M => 14,
                TmTagWidgetFontSize.S => 10,
                _ => 12
            };
        }
    }
}
