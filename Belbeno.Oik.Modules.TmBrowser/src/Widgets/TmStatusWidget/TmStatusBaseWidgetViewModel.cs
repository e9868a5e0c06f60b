/*
 * Drives a tile widget bound to one telemetry status signal. A document key of Tm kind becomes a
 * TmStatus, and while polling is active a background loop refreshes it and the tooltip. A click
 * either opens an events archive or simple graph for the same key or issues a telecontrol command.
 * Subclasses supply settings by assigning Config and then calling UpdateConfigProperties, which
 * derives the caption flags, font size, click targets and hand cursor. Telecontrol runs as a chain
 * of steps: refresh the state, validate access, evaluate scripted conditions, confirm with the
 * user, then execute, prompting for a password as often as the service asks.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AppBaseNs.Ui.Widgets;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using AppBaseNs.Interfaces;
using AppBaseNs.DataPresentation;
using Tin.Core;
using MefNs = System.ComponentModel.Composition;

namespace Belbeno.Oik.Modules.TmBrowser.Widgets.TmStatusWidget
{
    public abstract class TmStatusBaseWidgetViewModel : OpenDocumentButton
    {
        private readonly IInfrastructure _infr;
        private readonly IOikDataApi _api;
        private readonly ITmTelecontrolService _tmTelecontrolService;
        private UpdateService _updateService;
        /// <summary>
        /// Delay in milliseconds after each refresh. The delay follows the awaited update, so the
        /// period between refreshes is 1000 ms plus however long UpdateStatus takes.
        /// </summary>
        private const int UpdateInterval = 1000;
        /// <summary>
        /// Stays null until CanChangeDocIdAsync accepts a key; Update and Telecontrol both return
        /// early while it is null.
        /// </summary>
        private TmStatus? tmStatus;
        private TmStatusWidgetSettings? config;
        private bool configIsCaptionName;
        private bool configIsCaptionCustom;
        private int configFontSize;
        private bool hasAction;

        public override DocIdUsageFlags DocIdUsageFlags => DocIdUsageFlags.SingleMainDocId;
        public override KeyInputMethod DocIdInputMethod => KeyInputMethod.Method2;
        public override PollingStartApproach PollingStartApproach => PollingStartApproach.FromVisible;

        public TmStatus? TmStatus
        {
            get => tmStatus;
            set
            {
                if (value == tmStatus) return;

                tmStatus = value;

                OnPropertyChanged(nameof(TmStatus));
            }
        }

        public TmStatusWidgetSettings? Config
        {
            get => config;
            set
            {
                // Settings are compared with Equals, so a replacement that compares equal raises
                // no change notification.
                if (Equals(config, value)) return;

                config = value;

                OnPropertyChanged(nameof(Config));
            }
        }

        public bool ConfigIsCaptionName
        {
            get => configIsCaptionName;
            private set
            {
                if (value == configIsCaptionName) return;

                configIsCaptionName = value;

                // ConfigHasCaption is derived from both caption flags, so each caption setter
                // raises it as well.
                OnPropertyChanged(nameof(ConfigHasCaption));
                OnPropertyChanged(nameof(ConfigIsCaptionName));
            }
        }

        public bool ConfigIsCaptionCustom
        {
            get => configIsCaptionCustom;
            private set
            {
                if (value == configIsCaptionCustom) return;

                configIsCaptionCustom = value;

                OnPropertyChanged(nameof(ConfigHasCaption));
                OnPropertyChanged(nameof(ConfigIsCaptionCustom));
            }
        }

        public bool ConfigHasCaption => ConfigIsCaptionName || ConfigIsCaptionCustom;

        public int ConfigFontSize
        {
            get => configFontSize;
            private set
            {
                if (value == configFontSize) return;

                configFontSize = value;

                OnPropertyChanged(nameof(ConfigFontSize));
            }
        }

        public bool HasAction
        {
            get => hasAction;
            private set
            {
                if (value == hasAction) return;

                hasAction = value;

                // Cursor is computed from HasAction, so bindings need this notification to switch
                // between the hand and the default cursor.
                OnPropertyChanged(nameof(Cursor));
                OnPropertyChanged(nameof(HasAction));
            }
        }

        public override System.Windows.Input.Cursor? Cursor => HasAction ? System.Windows.Input.Cursors.Hand : null;

        #region Размещение и инициализация

        [MefNs.ImportingConstructor]
        protected TmStatusBaseWidgetViewModel(
            IInfrastructure infr, 
            IOikDataApi api, 
            ITmTelecontrolService tmTelecontrolService)
        {
            _infr = infr;
            _api = api;
            _tmTelecontrolService = tmTelecontrolService;
        }

        #endregion

        #region Жизненный цикл

        /// <summary>
        /// Each activation builds a fresh UpdateService, so a deactivate/activate pair ends one
        /// refresh loop and starts another. StartAsync is not awaited, so the loop runs alongside
        /// the caller.
        /// </summary>
        protected override void OnPollingActivated(bool isFirst)
        {
            _updateService = new(this);
            _updateService.StartAsync();
        }

        protected override void OnPollingDeactivated(bool isLast)
        {
            // Stops the loop started by the most recent activation.
            _updateService.StopAsync();
        }

        #endregion

        #region Привязка документа

        /// <summary>
        /// Accepts only keys that parse as Tma of type Tm. The channel, RTU and point become a new
        /// TmStatus, and its tag properties and class data are loaded before TargetDocId is set.
        /// Any other key, including null, returns false and leaves the current TmStatus unchanged.
        /// </summary>
        protected override async Task<bool> CanChangeDocIdAsync(VarKey newId, object? documentContext)
        {
            if (newId is not null && newId.TryAsTma(out var type) && type.Type == TmaType.Tm)
            {
                TmStatus = new TmStatus(type.Ch, type.Rtu, type.Point);
                await _api.UpdateTagPropertiesAndClassData(TmStatus);

                TargetDocId = newId;
                return true;
            }

            return false;
        }

        #endregion

        /// <summary>
        /// For archive and graph, the main click goes to the base command, whose targets
        /// UpdateConfigProperties pointed at that view with this DocId. Telecontrol is handled
        /// locally, and with no command set the click does nothing.
        /// </summary>
        protected override void ExecuteCoreMain(object? parameter)
        {
            switch (Config?.ClickCommand)
            {
                case TmStatusWidgetClickCommand.EventsArchive:
                    base.ExecuteCoreMain(null);
                    break;
                case TmStatusWidgetClickCommand.SimpleGraph:
                    base.ExecuteCoreMain(null);
                    break;
                case TmStatusWidgetClickCommand.Telecontrol:
                    Telecontrol();
                    break;
            }
        }

        /// <summary>
        /// The alternate click acts only for archive and graph; Telecontrol or no command does
        /// nothing.
        /// </summary>
        protected override void ExecuteCoreAlt1(object? parameter)
        {
            switch (Config?.ClickCommand)
            {
                case TmStatusWidgetClickCommand.EventsArchive:
                    base.ExecuteCoreAlt1(null);
                    break;
                case TmStatusWidgetClickCommand.SimpleGraph:
                    base.ExecuteCoreAlt1(null);
                    break;
            }
        }

        private async void Telecontrol()
        {
            if (TmStatus is null)
            {
                ShowToastError("Невозможно подать команду, адрес сигнала не задан");
                return;
            }

            // The signal is refreshed first so the target is the opposite of its current state.
            // IsOff true gives 1, otherwise 0. The confirmation text then uses CaptionCommandOn or
            // CaptionCommandOff to match.
            await _api.UpdateStatus(TmStatus);
            int explicitNewStatus = TmStatus.IsOff ? 1 : 0;

            if (!ValidateTelecontrol()) return;

            // Scripted interlock conditions. When the command is denied, each returned condition
            // is listed in a modal alert with a met or unmet mark, and nothing is sent.
            var (isAllowed, conditions) = await _tmTelecontrolService.CheckScriptExplicitly(TmStatus!, explicitNewStatus);
            if (!isAllowed)
            {
                var message = "Выдача ТУ запрещена следующими условиями:\n";
                conditions?.ForEach(c => message += "\n" + (c.IsConditionMet ? "✓" : "✘") + "   " + c.Text);

                GetGlobalModalService().Alert(message);
                return;
            }

            if (!GetGlobalModalService().Confirm(
                $"{(explicitNewStatus == 1 ? TmStatus.CaptionCommandOn : TmStatus.CaptionCommandOff)} {TmStatus.Name}?",
                $"Подать команду"))
            {
                return;
            }

            var result = await _tmTelecontrolService.ExecuteExplicitly(TmStatus!, explicitNewStatus);

            // The service may ask for a password any number of times. Each round prompts, passes
            // the password in and retries the command. Cancelling the prompt ends the command with
            // no message.
            while (result == TmTelecontrolResult.IsPasswordRequired)
            {
                string password = string.Empty;
                if (!await GetGlobalModalService().TryPromptPasswordAsync(
                        result =>
                        {
                            password = result;
                        },
                        "Введите пароль для выполнения команды ТУ",
                        "Подать команду с паролем"))
                {
                    return;
                }
                await _tmTelecontrolService.InputTelecontrolPassword(password);
                result = await _tmTelecontrolService.ExecuteExplicitly(TmStatus!, explicitNewStatus);
            }

            // After the loop, any result other than Success is reported together with its
            // description.
            if (result == TmTelecontrolResult.Success)
                ShowToast("Команда выдана");
            else
                ShowToastError($"Ошибка команды: {result.GetDescription()}");
        }

        /// <summary>
        /// Maps the service's verdict to an error toast. Only outcomes other than the three listed
        /// let the command go ahead.
        /// </summary>
        private bool ValidateTelecontrol()
        {
            switch (_tmTelecontrolService.Validate(TmStatus))
            {
                case TmTelecontrolValidationResult.IsNotDefined:
                    ShowToastError("Для данного сигнала не определено телеуправление");
                    return false;
                case TmTelecontrolValidationResult.HasNoAccess:
                    ShowToastError("Недостаточно прав для телеуправления");
                    return false;
                case TmTelecontrolValidationResult.ReliabilityIsBad:
                    ShowToastError("Телеуправление невозможно — нет достоверной информации о положении");
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Recomputes derived view state from Config and has to run after every Config assignment.
        /// With Config null, both caption flags are false, targets are cleared, HasAction is false
        /// and the font size is 12.
        /// </summary>
        protected virtual void UpdateConfigProperties()
        {
            ConfigIsCaptionName = Config?.CaptionMode == TmTagWidgetCaptionMode.Name;
            ConfigIsCaptionCustom = Config?.CaptionMode == TmTagWidgetCaptionMode.Custom;

            switch (Config?.ClickCommand)
            {
                case TmStatusWidgetClickCommand.EventsArchive:
                    // Points the inherited commands at the events archive with this widget's
                    // DocId.
                    OverrideCommandTargets(VarKeys.EventsArchive, this.DocId);
                    HasAction = true;
                    break;
                case TmStatusWidgetClickCommand.SimpleGraph:
                    OverrideCommandTargets(VarKeys.SimpleGraph, this.DocId);
                    HasAction = true;
                    break;
                case TmStatusWidgetClickCommand.Telecontrol:
                    // Telecontrol is handled in ExecuteCoreMain, so no document target is set, but
                    // the widget still counts as clickable.
                    OverrideCommandTargets(null, null);
                    HasAction = true;
                    break;
                default:
                    OverrideCommandTargets(null, null);
                    HasAction = false;
                    break;
            }

            // Large gives 18, Normal 14 and Small 10; any other value, or a null Config, gives 12.
            ConfigFontSize = Config?.FontSize switch
            {
                TmTagWidgetFontSize.Large => 18,
                TmTagWidgetFontSize.Normal => 14,
                TmTagWidgetFontSize.Small => 10,
                _ => 12
            };
        }

        protected virtual async Task Update()
        {
            // This runs every second. Nothing is refreshed until a signal key has been bound.
            if (TmStatus is null) return;
            await _api.UpdateStatus(TmStatus);
            // The tooltip shows the signal name and its current state caption on two lines.
            ToolTip = $"{TmStatus!.Name}{Environment.NewLine}{TmStatus.StatusCaption}";
        }

        #region UpdateService

        /// <summary>
        /// Сервис обновления сигнала.
        /// </summary>
        private class UpdateService : Tm.Services.BackgroundService
        {
            /// <summary>
            /// Back reference to the widget. The loop calls the owner's Update, which derived
            /// classes may override.
            /// </summary>
            private readonly TmStatusBaseWidgetViewModel _owner;

            public UpdateService(TmStatusBaseWidgetViewModel owner)
            {
                _owner = owner;
            }

            /// <summary>
            /// Refreshes, then waits UpdateInterval. Cancelling the token cuts the wait short, and
            /// Task.Delay then throws OperationCanceledException instead of returning, so the loop
            /// ends through that exception or through the next condition check.
            /// </summary>
            protected override async Task ExecuteAsync(CancellationToken stoppingToken)
            {
                while (!stoppingToken.IsCancellationRequested)
                {
                    await _owner.Update();
                    await Task.Delay(UpdateInterval, stoppingToken);
                }
            }
        }

        #endregion
    }
}
