/*
 * Runs operator actions on telemetry signals shown on a scheme document: manual switching and
 * acknowledgement of statuses, manual and backdated entry of values, telecontrol, and step, code
 * or value regulation, plus opening detail dialogs. The owner document must be set first through
 * SetOwner, because every action uses it for rights checks by DocGroupId, modal dialogs and
 * toasts. Each action follows the same chain: a null guard, a rights or validation check, user
 * dialogs, an optional script check with override, and a topology check for status switches. Then
 * comes the call into the data API or telecontrol service, with a password retry loop for
 * commands, and finally a success or error toast.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using AppBaseNs.Interfaces;
using AppBaseNs.DataPresentation;
using Belbeno.Oik.Utils;
namespace Belbeno.Oik.Modules.Scheme.Services
{
    [Export(typeof(SchemeTmService))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class SchemeTmService
    {
        /// <summary>
        /// Used only to create the analog and accumulator detail documents through IoC in
        /// OpenAnalog and OpenAccum.
        /// </summary>
        readonly IInfrastructure _infr;
        /// <summary>
        /// Receives the final manual switch, acknowledgement and manual or backdated value writes
        /// once every dialog has been confirmed.
        /// </summary>
        readonly IOikDataApi _api;
        /// <summary>
        /// Validates, checks scripts for, executes and regulates commands, and takes the password
        /// when a command returns WrongPassword.
        /// </summary>
        readonly ITmTelecontrolService _tmTelecontrolService;
        /// <summary>
        /// Answers the permission questions asked before dialogs: manual switching and analog entry
        /// per document group, acknowledgement, manual blocking and skipping confirmation.
        /// </summary>
        readonly IUserService _userService;
        /// <summary>
        /// Sends the backdated-entry notifications and serves the equipment terminal topology
        /// request used by ConfirmSwitchIsAllowedByTopology.
        /// </summary>
        readonly IMqService _mqService;

        /// <summary>
        /// Set by SetOwner rather than injected; every public method except the topology check's
        /// early exits dereferences it, so it must be assigned before any action is run.
        /// </summary>
        ISchemeSvgDocument _owner;

        /// <summary>
        /// The class is exported as NonShared, so MEF builds a new instance for each import and
        /// each owner document gets its own service and owner reference.
        /// </summary>
        [ImportingConstructor]
        public SchemeTmService(
            IInfrastructure infr, IOikDataApi api,
            ITmTelecontrolService tmTelecontrolService, IUserService userService, IMqService mqService)
        {
            _infr = infr;
            _api = api;
            _tmTelecontrolService = tmTelecontrolService;
            _userService = userService;
            _mqService = mqService;
        }

        /// <summary>
        /// Returns this so a caller can chain it directly after the instance is obtained.
        /// </summary>
        public SchemeTmService SetOwner(ISchemeSvgDocument owner)
        {
            _owner = owner;
            return this;
        }

        /// <summary>
        /// Flips a status by hand. A null status is ignored, and users without switch rights for
        /// the owner's document group get an error toast.
        /// </summary>
        public async Task SwitchStatusManually(TmStatus status, Tob tob = null)
        {
            if (status == null) return;
            if (!_userService.CanSwitchStatusManually(_owner.DocGroupId))
            {
                _owner.ShowToastError("Недостаточно прав для переключения состояния");
                return;
            }                
            // Starts from the current block flag, so if every dialog is skipped the manual block
            // state is sent back unchanged.
            bool alsoBlockManually = status.IsManuallyBlocked;
            // Users allowed to skip confirmation go straight to the topology check with the block
            // flag untouched.
            if (!_userService.CanSkipSwitchStatusManuallyConfirmation())
            {                
                // The dialog names the target position, which is the opposite of the current one:
                // a status that is off shows CaptionOn, otherwise CaptionOff.
                var message = $"Установить состояние \"{status.Name}\"" +
                                $" в положение {(status.IsOff ? status.CaptionOn : status.CaptionOff)} ?";
                if (_userService.CanBlockManually()) // только если можно блокировать - предлагать опцию блокировки
                {
                    // The extra toggle callback overwrites alsoBlockManually with the user's
                    // choice; its initial position mirrors the current block flag.
                    if (!await
                            _owner.PrepareModalService()
                                .ConfirmWithExtraToggleAsync(extraResult => alsoBlockManually = extraResult,
                                    content: message,
                                    extraToggleContent: "Блокировка приема от телемеханики",
                                    extraToggleDefaultValue: status.IsManuallyBlocked,
                                    okButtonContent: "Переключить состояние"))
                        return;
                }
                else if (
                    !await _owner.PrepareModalService().ConfirmAsync(content: message,
                        okButtonContent: "Переключить состояние"))
                    return;
            }

            // Runs even when confirmation was skipped, so topology warnings still reach users who
            // may bypass the first dialog.
            if (!await ConfirmSwitchIsAllowedByTopology(status, tob)) return;

            await _api.SwitchStatusManually(status, alsoBlockManually);
            _owner.ShowToast("Состояние сигнала переключено");               
        }

        public async Task AckStatus(TmStatus status)
        {
            if (status == null) return;
            if (!_userService.CanAck())
            {
                _owner.ShowToastError("Недостаточно прав для квитирования сигнала");
                return;
            }
            await _api.AckStatus(status);
            _owner.ShowToast("Сигнал квитирован");
        }

        /// <summary>
        /// Issues a telecontrol command that drives the status to the opposite position, after
        /// validation, a script check with optional override and a topology check.
        /// actionAfterCommand runs right before each execution attempt, including retries after a
        /// password prompt.
        /// </summary>
        public async Task Telecontrol(TmStatus status, Tob tob, System.Action actionAfterCommand = null)
        {
            if (status == null) return;
            // Awaited before IsOff is read, so the target position is computed from the status as
            // it stands after this call.
            await _api.UpdateStatus(status);
            // Target is the inverse of the current state: an off status yields 1 and the
            // confirmation uses CaptionCommandOn; an on status yields 0 and uses
            // CaptionCommandOff.
            int explicitNewStatus = status.IsOff ? 1 : 0;
            // Validation runs after the update so its checks see the same status the target was
            // computed from.
            if (!ValidateTelecontrol(status)) return; 
            // The target position is passed explicitly so the script is evaluated for the
            // transition actually about to be commanded.
            var (isScriptMet, scriptConditions) =
                await _tmTelecontrolService.CheckScriptExplicitly(status, explicitNewStatus);
            bool overrideScript;
            if (isScriptMet)
            {
                if (!await _owner.PrepareModalService().ConfirmAsync(
                    $"{(explicitNewStatus == 1 ? status.CaptionCommandOn : status.CaptionCommandOff)} {status.Name}?",
                    "Подать команду")) return;
                overrideScript = false;
            }
            else
            {
                // Builds a list of script conditions, one line each, marked ✓ when met and ✘ when
                // not; a null list leaves just the header.
                var message = "Выдача ТУ запрещена следующими условиями:\n";
                scriptConditions?.ForEach(c => message += $"\n{(c.IsConditionMet ? "✓" : "✘")}   {c.Text}");
                // Without override rights the user only sees the conditions and the command is
                // dropped.
                if(!_tmTelecontrolService.CanOverrideScript())
                {
                    await _owner.PrepareModalService().AlertAsync(message);
                    return;
                }
                message += "\n\nИгнорировать блокировку и подать команду?";
                if (!await _owner.PrepareModalService().ConfirmAsync(message, "Подать команду в обход блокировки")) return;
                // Passed to every execution attempt below, including password retries, so the
                // override choice survives the retry loop.
                overrideScript = true;
            }

            if (!await ConfirmSwitchIsAllowedByTopology(status, tob)) return;

            actionAfterCommand?.Invoke();
            var telecontrolResult = await _tmTelecontrolService.ExecuteExplicitly(status, explicitNewStatus, overrideScript);
            // Repeats until the result is anything other than WrongPassword or the user cancels
            // the password prompt; a cancel returns silently with no toast.
            while (telecontrolResult == TmTelecontrolResult.WrongPassword)
            {
                var password = string.Empty;
                if (!await _owner.PrepareModalService().TryPromptPasswordAsync(result => { password = result; },
                        "Введите пароль для выполнения команды ТУ", "Подать команду с паролем")) return;
                await _tmTelecontrolService.InputTelecontrolPassword(password);
                actionAfterCommand?.Invoke();
                telecontrolResult =
                    await _tmTelecontrolService.ExecuteExplicitly(status, explicitNewStatus, overrideScript);
            }

            // Any non-Ok result, other than a wrong password, ends up here and is shown through
            // its description.
            if (telecontrolResult == TmTelecontrolResult.Ok)
                _owner.ShowToast("Команда выдана");
            else
                _owner.ShowToastError("Ошибка команды: " + telecontrolResult.GetDescription());
        }

        /// <summary>
        /// Maps the service's validation result to a user-facing error toast; any result other than
        /// the three listed cases lets the command proceed.
        /// </summary>
        bool ValidateTelecontrol(TmStatus status)
        {
            switch (_tmTelecontrolService.Validate(status))
            {
                case TmTelecontrolValidationResult.NoTelecontrol:
                {
                    _owner.ShowToastError("Для данного сигнала не определено телеуправление");
                    return false;
                }
                case TmTelecontrolValidationResult.NoPermissions:
                    _owner.ShowToastError("Недостаточно прав для телеуправления");
                    return false;
                case TmTelecontrolValidationResult.UndefinedPosition:
                    _owner.ShowToastError("Телеуправление невозможно — нет достоверной информации о положении");
                    return false;
                default: return true;
            }
        }

        /// <summary>
        /// Writes an analog value by hand, optionally changing its manual block flag when the user
        /// may block. A null analog or missing rights for the document group stops before any
        /// dialog.
        /// </summary>
        public async Task SetAnalogManually(TmAnalog analog)
        {
            if (analog == null) return;            
            if (!_userService.CanSetAnalogManually(_owner.DocGroupId))
            {
                _owner.ShowToastError("Недостаточно прав для ручного ввода значения");
                return;
            }
            // float.MinValue is only a placeholder; every path that reaches the API call has gone
            // through a successful prompt whose callback overwrote it.
            float value = float.MinValue;
            // Users without block rights get the plain prompt, so the current block flag is sent
            // back unchanged.
            bool alsoBlockManually = analog.IsManuallyBlocked;
            // An uninitialized analog offers 0 instead of its stored value, for example a fresh
            // analog shows 0 while one holding 12.5 shows 12.5.
            float defaultValue = analog.IsInit ? analog.Value : 0;
            if (_userService.CanBlockManually()) // только если можно блокировать - предлагать опцию блокировки
            {
                if (!await _owner.PrepareModalService()
                        .TryPromptFloatWithExtraToggleAsync(result => { value = result; },
                            result => { alsoBlockManually = result; },
                            content: "Введите новое значение " + analog.Name,
                            extraToggleContent: "Блокировка приема от телемеханики",
                            extraToggleDefaultValue: analog.IsManuallyBlocked,
                            okButtonContent: "Установить значение",
                            defaultValue: defaultValue,
                            precision: analog.Precision,
                            unit: analog.Unit
                        )) return;
            }
            else if (!await _owner.PrepareModalService().TryPromptFloatAsync(result => { value = result; },
                         content: "Введите новое значение " + analog.Name,
                         okButtonContent: "Установить значение",
                         defaultValue: defaultValue,
                         precision: analog.Precision,
                         unit: analog.Unit
                     )) return;
            await _api.SetAnalogManually(analog, value, alsoBlockManually);
            _owner.ShowToast("Новое значение измерения установлено");
        }

        /// <summary>
        /// Enters an analog value stamped with a user-chosen time, then publishes the entry through
        /// the message service; unlike the plain manual entry it never touches the block flag.
        /// </summary>
        public async Task SetAnalogBackdateManually(TmAnalog analog)
        {
            if (analog == null) return;
            if (!_userService.CanSetAnalogManually(_owner.DocGroupId))
            {
                _owner.ShowToastError("Недостаточно прав для ручного ввода значения");
                return;
            }

            float value = float.MinValue;
            float defaultValue = analog.IsInit ? analog.Value : 0;
            if (!await _owner.PrepareModalService()
                    .TryPromptFloatAsync(result => { value = result; },
                        content: "Введите значение " + analog.Name,
                        okButtonContent: "Установить значение",
                        defaultValue: defaultValue,
                        precision: analog.Precision,
                        unit: analog.Unit
                    )) return;
            
            DateTime? time = null;
            // Cancelling the date dialog or returning no time aborts before anything is written;
            // the default offered is the local current time.
            if (!await _owner.PrepareModalService()
                    .TryPromptDateTimeAsync(result => { time = result; },
                        content: "Укажите время занесения значения",
                        okButtonContent: "Установить значение",
                        defaultValue: DateTime.Now
                    ) || time == null) return;
            
            // The API write is awaited before the notification, so a failed write throws before
            // any message is published.
            await _api.SetAnalogBackdateManually(analog, value, time.Value);
            // The published text is the entered value formatted with the analog's unit, not the
            // analog's current value.
            await _mqService.PublishTmTagSetBackdateManually(analog, analog.FakeValueWithUnitString(value), time.Value);
            _owner.ShowToast("Новое значение измерения установлено");
        }

        /// <summary>
        /// Sets a status to a chosen position at a chosen time and publishes the entry, using the
        /// same switch right as manual switching.
        /// </summary>
        public async Task SetStatusBackdateManually(TmStatus status)
        {
            if (status == null) return;
            if (!_userService.CanSwitchStatusManually(_owner.DocGroupId))
            {
                _owner.ShowToastError("Недостаточно прав для переключения состояния");
                return;
            }                

            var caption = $"Установить состояние \"{status.Name}\" в положение";
            // Offers both positions regardless of the current one: key 0 is labelled CaptionOff
            // and key 1 CaptionOn.
            Dictionary<int, string> values = new() {{0, status.CaptionOff}, {1, status.CaptionOn}};
            // -1 is replaced by the selected key when the selection dialog succeeds; a cancel
            // returns before it is used.
            int newStatus = -1;
            if (!await _owner.PrepareModalService().TrySelectAsync(result => { newStatus = result; },
                    new SelectDialogOptions {Content = caption, OkButtonContent = "Установить состояние", Values = values})) return;
            
            DateTime? time = null;
            if (!await _owner.PrepareModalService()
                    .TryPromptDateTimeAsync(result => { time = result; },
                        content: "Укажите время занесения состояния",
                        okButtonContent: "Установить состояние",
                        defaultValue: DateTime.Now
                    ) || time == null) return;
            
            await _api.SetStatusBackdateManually(status, newStatus, time.Value);
            // Any positive key is published with CaptionOn, so selecting 1 sends CaptionOn and 0
            // sends CaptionOff.
            await _mqService.PublishTmTagSetBackdateManually(status, newStatus > 0 ? status.CaptionOn : status.CaptionOff, time.Value);
            _owner.ShowToast("Состояние сигнала переключено");
        }

        /// <summary>
        /// Sends a one-step increase command. The flow is validation, a script check with
        /// confirmation or override, then execution with password retries.
        /// </summary>
        public async Task TeleregulateByStepUp(TmAnalog analog)
        {
            if (analog == null) return;            
            if (!ValidateRegulateCommand(analog)) return;
            // Unlike telecontrol of a status, the script is checked for the analog without an
            // explicit target value.
            var (isScriptMet, scriptConditions) = await _tmTelecontrolService.CheckScript(analog);
            bool overrideScript;
            if (isScriptMet)
            {
                if (!await _owner.PrepareModalService()
                        .ConfirmAsync($"Увеличить \"{analog.Name}\" на единицу?", "Подать команду увеличения")) return;
                overrideScript = false;
            }
            else
            {
                var message = "Выдача команды запрещена следующими условиями:\n";
                scriptConditions?.ForEach(c => message += $"\n{(c.IsConditionMet ? "✓" : "✘")}   {c.Text}");
                if(!_tmTelecontrolService.CanOverrideScript())
                {
                    await _owner.PrepareModalService().AlertAsync(message);
                    return;
                }
                message += "\n\nИгнорировать блокировку и подать команду увеличения?";
                if (!await _owner.PrepareModalService().ConfirmAsync(message, "Подать команду в обход блокировки")) return;
                overrideScript = true;
            }
            var telecontrolResult = await _tmTelecontrolService.TeleregulateByStepUp(analog, overrideScript);
            // Same retry rule as telecontrol: loop while WrongPassword and exit quietly if the
            // password prompt is cancelled; no extra callback runs between attempts here.
            while (telecontrolResult == TmTelecontrolResult.WrongPassword)
            {
                var password = string.Empty;
                if (!await _owner.PrepareModalService().TryPromptPasswordAsync(result => { password = result; },
                        "Введите пароль для выполнения команды регулирования", "Подать команду с паролем")) return;
                await _tmTelecontrolService.InputTelecontrolPassword(password);
                telecontrolResult =
                    await _tmTelecontrolService.TeleregulateByStepUp(analog, overrideScript);
            }

            if (telecontrolResult == TmTelecontrolResult.Ok)
                _owner.ShowToast("Команда выдана");
            else
                _owner.ShowToastError("Ошибка команды: " + telecontrolResult.GetDescription());
        }

        /// <summary>
        /// Mirror of TeleregulateByStepUp for a one-step decrease, with its own confirmation text
        /// and command call.
        /// </summary>
        public async Task TeleregulateByStepDown(TmAnalog analog)
        {
            if (analog == null) return;            
            if (!ValidateRegulateCommand(analog)) return;
            var (isScriptMet, scriptConditions) = await _tmTelecontrolService.CheckScript(analog);
            bool overrideScript;
            if (isScriptMet)
            {
                if (!await _owner.PrepareModalService()
                        .ConfirmAsync($"Уменьшить \"{analog.Name}\" на единицу?", "Подать команду уменьшения")) return;
                overrideScript = false;
            }
            else
            {
                var message = "Выдача команды запрещена следующими условиями:\n";
                scriptConditions?.ForEach(c => message += $"\n{(c.IsConditionMet ? "✓" : "✘")}   {c.Text}");
                if(!_tmTelecontrolService.CanOverrideScript())
                {
                    await _owner.PrepareModalService().AlertAsync(message);
                    return;
                }
                message += "\n\nИгнорировать блокировку и подать команду уменьшения?";
                if (!await _owner.PrepareModalService().ConfirmAsync(message, "Подать команду в обход блокировки")) return;
                overrideScript = true;
            }

            var telecontrolResult = await _tmTelecontrolService.TeleregulateByStepDown(analog, overrideScript);
            while (telecontrolResult == TmTelecontrolResult.WrongPassword)
            {
                var password = string.Empty;
                if (!await _owner.PrepareModalService().TryPromptPasswordAsync(result => { password = result; },
                        "Введите пароль для выполнения команды регулирования", "Подать команду с паролем")) return;
                await _tmTelecontrolService.InputTelecontrolPassword(password);
                telecontrolResult =
                    await _tmTelecontrolService.TeleregulateByStepDown(analog, overrideScript);
            }

            if (telecontrolResult == TmTelecontrolResult.Ok)
                _owner.ShowToast("Команда выдана");
            else
                _owner.ShowToastError("Ошибка команды: " + telecontrolResult.GetDescription());
        }

        /// <summary>
        /// Regulates an analog to an integer code the user types. The value prompt happens before
        /// the script check, so a met script proceeds without a second confirmation.
        /// </summary>
        public async Task TeleregulateByCode(TmAnalog analog)
        {
            if (analog == null) return;
            if (!ValidateRegulateCommand(analog)) return;

            // int.MinValue is replaced by the prompt callback; a cancelled prompt returns before
            // the code is used.
            int code = int.MinValue;
            float currentValue = analog.IsInit ? analog.Value : 0;
            // The default is the current value truncated toward zero by the int cast, for example
            // 7.8 offers 7 and -2.6 offers -2.
            if (!await _owner.PrepareModalService().TryPromptIntAsync(result => { code = result; },
                    content: "Введите новое значение регулирования " + analog.Name,
                    okButtonContent: "Подать команду регулирования",
                    defaultValue: (int) currentValue,
                    unit: analog.Unit
                )) return;

            var (isScriptMet, scriptConditions) = await _tmTelecontrolService.CheckScript(analog);
            bool overrideScript;
            if (isScriptMet)
            {
                overrideScript = false;
            }
            else
            {
                var message = "Выдача команды запрещена следующими условиями:\n";
                scriptConditions?.ForEach(c => message += $"\n{(c.IsConditionMet ? "✓" : "✘")}   {c.Text}");
                if(!_tmTelecontrolService.CanOverrideScript())
                {
                    await _owner.PrepareModalService().AlertAsync(message);
                    return;
                }
                message += "\n\nИгнорировать блокировку и подать команду?";
                if (!await _owner.PrepareModalService().ConfirmAsync(message, "Подать команду в обход блокировки")) return;
                overrideScript = true;
            }

            // The same code entered once is reused for every password retry.
            var telecontrolResult = await _tmTelecontrolService.TeleregulateByCode(analog, code, overrideScript);
            while (telecontrolResult == TmTelecontrolResult.WrongPassword)
            {
                var password = string.Empty;
                if (!await _owner.PrepareModalService().TryPromptPasswordAsync(result => { password = result; },
                        "Введите пароль для выполнения команды регулирования", "Подать команду с паролем")) return;
                await _tmTelecontrolService.InputTelecontrolPassword(password);
                telecontrolResult =
                    await _tmTelecontrolService.TeleregulateByCode(analog, code, overrideScript);
            }

            if (telecontrolResult == TmTelecontrolResult.Ok)
                _owner.ShowToast("Команда выдана");
            else
                _owner.ShowToastError("Ошибка команды: " + telecontrolResult.GetDescription());
        }

        /// <summary>
        /// Regulates an analog to a float value the user types, prompting with the analog's
        /// precision and unit before the script check; no confirmation is asked when the script is
        /// met.
        /// </summary>
        public async Task TeleregulateByValue(TmAnalog analog)
        {
            if (analog == null) return;
            if (!ValidateRegulateCommand(analog)) return;

            float value = float.MinValue;
            float defaultValue = analog.IsInit ? analog.Value : 0;
            if (!await _owner.PrepareModalService().TryPromptFloatAsync(result => { value = result; },
                    content: "Введите новое значение регулирования " + analog.Name,
                    okButtonContent: "Подать команду регулирования",
                    defaultValue: defaultValue,
                    precision: analog.Precision,
                    unit: analog.Unit
                )) return;

            var (isScriptMet, scriptConditions) = await _tmTelecontrolService.CheckScript(analog);
            bool overrideScript;
            if (isScriptMet)
            {
                overrideScript = false;
            }
            else
            {
                var message = "Выдача команды запрещена следующими условиями:\n";
                scriptConditions?.ForEach(c => message += $"\n{(c.IsConditionMet ? "✓" : "✘")}   {c.Text}");
                if(!_tmTelecontrolService.CanOverrideScript())
                {
                    await _owner.PrepareModalService().AlertAsync(message);
                    return;
                }
                message += "\n\nИгнорировать блокировку и подать команду?";
                if (!await _owner.PrepareModalService().ConfirmAsync(message, "Подать команду в обход блокировки")) return;
                overrideScript = true;
            }

            var telecontrolResult = await _tmTelecontrolService.TeleregulateByValue(analog, value, overrideScript);
            while (telecontrolResult == TmTelecontrolResult.WrongPassword)
            {
                var password = string.Empty;
                if (!await _owner.PrepareModalService().TryPromptPasswordAsync(result => { password = result; },
                        "Введите пароль для выполнения команды регулирования", "Подать команду с паролем")) return;
                await _tmTelecontrolService.InputTelecontrolPassword(password);
                telecontrolResult =
                    await _tmTelecontrolService.TeleregulateByValue(analog, value, overrideScript);
            }

            if (telecontrolResult == TmTelecontrolResult.Ok)
                _owner.ShowToast("Команда выдана");
            else
                _owner.ShowToastError("Ошибка команды: " + telecontrolResult.GetDescription());
        }

        /// <summary>
        /// Maps the regulation validation result to a user-facing error toast; anything other than
        /// the three listed cases lets the command continue.
        /// </summary>
        bool ValidateRegulateCommand(TmAnalog analog)
        {
            switch (_tmTelecontrolService.Validate(analog))
            {
                case TmTeleregulateValidationResult.NoTeleregulate:
                {
                    _owner.ShowToastError("Для данного измерения не определено регулирование");
                    return false;
                }
                case TmTeleregulateValidationResult.NoPermissions:
                    _owner.ShowToastError("Недостаточно прав для регулирования");
                    return false;
                case TmTeleregulateValidationResult.UndefinedValue:
                    _owner.ShowToastError("Регулирование невозможно — нет достоверной информации о положении");
                    return false;
                default: return true;
            }
        }

        /// <summary>
        /// Shows the analog detail document as a modal; the owner must also implement
        /// ISchemeSvgCimDocument, otherwise the cast throws InvalidCastException.
        /// </summary>
        public async Task OpenAnalog(TmAnalog tmAnalog)
        {
            if (tmAnalog == null) return;
            var doc = _infr.MakeDocumentByIoC<ISchemeTmAnalog>().SetOwner((ISchemeSvgCimDocument)_owner).SetInput(tmAnalog);
            // Prepare is awaited before ShowAsync so the dialog opens with its data already
            // loaded.
            await doc.Prepare();
            await _owner.PrepareModalService().ShowAsync(doc);
        }        
        
        /// <summary>
        /// Same flow as OpenAnalog for an accumulator, with the same requirement that the owner be
        /// an ISchemeSvgCimDocument.
        /// </summary>
        public async Task OpenAccum(TmAccum tmAccum)
        {
            if (tmAccum == null) return;
            var doc = _infr.MakeDocumentByIoC<ISchemeTmAccum>().SetOwner((ISchemeSvgCimDocument)_owner).SetInput(tmAccum);
            await doc.Prepare();
            await _owner.PrepareModalService().ShowAsync(doc);
        }

        /// <summary>
        /// Returns whether a switch may go ahead based on the equipment's terminal topology; only
        /// the warning paths ask the user, and every other path allows the switch. Called by manual
        /// switching and telecontrol after their own confirmations.
        /// </summary>
        public async Task<bool> ConfirmSwitchIsAllowedByTopology(TmStatus tmStatus, Tob tob)
        {
            // A status that is currently on is being switched off, so no topology warning applies;
            // only off-to-on transitions are checked, and tob null skips the check entirely.
            if (tmStatus.IsOn) return true;
            if (tob == null) return true;
            
            var terminalsTopologyStatuses = new List<CimTopologyStatus>();
            try
            {
                // A failed topology request only shows a toast and leaves the list empty, which
                // the next check turns into permission to switch.
                terminalsTopologyStatuses.AddRange(await _mqService.RequestEquipmentTerminalsTopologyStatus(tob));
            }
            catch (Exception e)
            {
                _owner.ShowToastError($"Ошибка запроса топологии по элементу для переключения: {e.Message}");
            }
            
            if (terminalsTopologyStatuses.Count == 0) return true;

            // For these two type codes only the first terminal is read, and a warning about an
            // energized line is raised when that terminal carries the Energized flag.
            if (tob.Type is 54 or 398)
            {
                var singleTerminalTopologyStatus = terminalsTopologyStatuses.ElementAt(0);
                if (singleTerminalTopologyStatus.HasFlag(CimTopologyStatus.Energized))
                {
                    return await _owner.PrepareModalService().ConfirmAsync(
                            "Обратите внимание, будет включено заземление на линию под напряжением",
                            "Всё равно включить");
                }
            }
            else if (terminalsTopologyStatuses.Count == 2)
            {
                var firstTerminalTopologyStatus = terminalsTopologyStatuses.ElementAt(0);
                var secondTerminalTopologyStatus = terminalsTopologyStatuses.ElementAt(1);
                // Exactly one grounded terminal triggers the grounded-line warning, for example
                // Grounded on the first and none on the second; both grounded or neither grounded
                // skip it.
                if ((firstTerminalTopologyStatus.HasFlag(CimTopologyStatus.Grounded) && !secondTerminalTopologyStatus.HasFlag(CimTopologyStatus.Grounded))
                    ||
                    (secondTerminalTopologyStatus.HasFlag(CimTopologyStatus.Grounded) && !firstTerminalTopologyStatus.HasFlag(CimTopologyStatus.Grounded))
                   )
                {
                    return await _owner.PrepareModalService().ConfirmAsync(
                            "Обратите внимание, элемент будет включен на заземленную линию",
                            "Всё равно включить");
                }
                else if (firstTerminalTopologyStatus.HasFlag(CimTopologyStatus.Energized) && secondTerminalTopologyStatus.HasFlag(CimTopologyStatus.Energized))
                {
                    return await _owner.PrepareModalService().ConfirmAsync(
                            "Обратите внимание, элемент уже запитан с двух сторон",
                            "Всё равно включить");
                }
            }
            
            return true;
        }
    }
}
