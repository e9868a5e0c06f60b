/*
 * Adds, edits, retypes and removes the bindings attached to a scheme element (Tob), and shows the
 * user confirmations, choice dialogs and error toasts along the way. In each change the database
 * call through _dbService comes first, and a matching added, removed, edited or type-changed event
 * goes out through _mqService only after that call succeeds. Most failures end as an error toast
 * and a result of false, Guid.Empty, 0 or null rather than an exception. Address bindings are
 * routed by tag type into status, analog and accum helpers that all end in ExecuteAddTmBinding.
 * Name/value kinds (tag list, tech info, document, process, script, map, video) share
 * AddNameValueBinding, and type changes share UpdateBindingType with one allowed-type array per
 * kind. SetOwner must be called first, because every message and dialog goes through _owner.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Scheme.Services;

/// <summary>
/// Сервис действий над привязками.
/// </summary>
[Export(typeof(SchemeBindingsService))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class SchemeBindingsService
{
    /// <summary>
    /// Expression-bodied, so the text is rebuilt on each read from MaxTmBindingsPerOperation; with
    /// the constant at 25 the message states 25, and changing the constant changes the text.
    /// </summary>
    public static string TooManyTmBindingsMessage => $"За один раз можно привязать не более {MaxTmBindingsPerOperation} адресов; для большого числа адресов используйте привязку пользовательского списка";

    /// <summary>
    /// Built the same way as the property above, so it always quotes the current value of
    /// MaxTmBindingsPerOperation.
    /// </summary>
    public static string TooManyTmBindingsInClipboardMessage => $"В буфере обмена больше {MaxTmBindingsPerOperation} ТМ-привязок, вставка отменена";

    /// <summary>
    /// Максимальное количество привязок ТМ за один раз.
    /// </summary>
    public const int MaxTmBindingsPerOperation = 25;

    /// <summary>
    /// Provides the data context whose status and analog class dictionaries drive class-based type
    /// resolution, and creates the bindings history document.
    /// </summary>
    private readonly IInfrastructure _infr;
    /// <summary>
    /// Fills a tag's properties and class data from its address, so that ClassId is known before a
    /// binding type is chosen for it.
    /// </summary>
    private readonly Tm.Interfaces.IOikDataApi _api;
    /// <summary>
    /// Storage for every binding lookup and change; its return values decide whether an event is
    /// published and what the caller gets back.
    /// </summary>
    private readonly DbService _dbService;
    /// <summary>
    /// Publishes binding events only after the matching database step has returned success.
    /// </summary>
    private readonly IMqService _mqService;
    /// <summary>
    /// Null until SetOwner runs. Every toast, confirmation, selection dialog and modal display
    /// dereferences it with the null-forgiving operator, so any path that reaches one of them with
    /// no owner set throws NullReferenceException.
    /// </summary>
    private ISchemeDocument? _owner;

    /// <summary>
    /// Holds the same value that the extra and auto status paths fall back to when the tag class
    /// matches no allowed type.
    /// </summary>
    private const TobBindingType DefaultTmStatusType = TobBindingType.UndefinedTmStatus;
    /// <summary>
    /// Holds the same value that the extra and auto analog paths fall back to when the tag class
    /// matches no allowed type.
    /// </summary>
    private const TobBindingType DefaultTmAnalogType = TobBindingType.UndefinedTmAnalog;

    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="SchemeBindingsService"/>.
    /// </summary>
    [ImportingConstructor]
    public SchemeBindingsService(IInfrastructure infr, Tm.Interfaces.IOikDataApi api, DbService dbService, IMqService mqService)
    {
        // The part is NonShared under MEF, so each import gets its own instance, and an owner set
        // on one instance does not carry over to another.
        _infr = infr;
        _api = api;
        _dbService = dbService;
        _mqService = mqService;
    }

    #region Методы управления

    /// <summary>
    /// Устанавливает владельца сервиса.
    /// </summary>
    public SchemeBindingsService SetOwner(ISchemeDocument? owner)
    {
        // Returns this so that it can be chained, for example SetOwner(doc).AddTechBinding(...).
        // Passing null clears the owner.
        _owner = owner;
        return this;
    }

    /// <summary>
    /// Привязывает к элементу основной ТС/ТИ/ТИИ.
    /// </summary>
    public async Task<bool> AddOrUpdateMainTmBinding(Tob tob, TmAddr tmAddr, int orderIx)
    {
        // A null element or address returns false without any message. Every other outcome depends
        // on the tag type of the address.
        if (tob is null || tmAddr == null)
            return false;
        // Each supported tag type goes to its own main-binding helper. Any other type shows an
        // error and adds nothing.
        switch (tmAddr.Type)
        {
            case TmType.TS:
                return await AddOrUpdateMainTmStatusBinding(tob, tmAddr, orderIx);
            case TmType.TI:
                return await AddOrUpdateMainTmAnalogBinding(tob, tmAddr, orderIx);
            case TmType.TII:
                return await AddOrUpdateMainTmAccumBinding(tob, tmAddr, orderIx);
            default:
                _owner!.ShowToastError("Можно привязать только сигнал или измерение");
                return false;
        }
    }

    /// <summary>
    /// Привязывает к элементу основную ТС.
    /// </summary>
    private async Task<bool> AddOrUpdateMainTmStatusBinding(Tob tob, TmAddr tmAddr, int orderIx)
    {
        // An element is expected to hold at most one main status binding. An existing one is
        // removed, after the user agrees, before the new one is added.
        var bindingType = TobBindingType.MainTmStatus;
        var existingBindingId = await _dbService.FindTmBinding(tob, bindingType);
        if (existingBindingId.HasValue)
        {
            // If the user declines, the method returns false and nothing in the database or
            // message queue changes.
            if (!await _owner!.PrepareModalService().ConfirmAsync("Привязка основного сигнала уже существует, перезаписать?", "Перезаписать привязку"))
                return false;

            // The pseudo binding carries only the element, the type and the id found in storage,
            // which is enough for both the delete and the removal event.
            var pseudoBinding = CreatePseudoBinding(tob, bindingType, existingBindingId.Value);
            try
            {
                // The delete runs before the publish. If the delete throws, no event goes out and
                // the new binding is not attempted.
                await _dbService.DeleteBinding(pseudoBinding);
                await _mqService.PublishBindingRemoved(pseudoBinding);
            }
            catch (Exception ex)
            {
                _owner!.ShowToastError(ex.Message);
                return false;
            }
        }

        // If this add then fails, for example because the address is already bound with this type,
        // the earlier main binding has already been deleted and its removal published.
        return await ExecuteAddTmBinding(tob, tmAddr, bindingType, orderIx);
    }

    /// <summary>
    /// Привязывает к элементу основную ТИ.
    /// </summary>
    private async Task<bool> AddOrUpdateMainTmAnalogBinding(Tob tob, TmAddr tmAddr, int orderIx)
    {
        // Same replace-then-add sequence as the status version, keyed on MainTmAnalog.
        var bindingType = TobBindingType.MainTmAnalog;
        var existingBindingId = await _dbService.FindTmBinding(tob, bindingType);
        if (existingBindingId.HasValue)
        {
            // Declining keeps the existing main analog binding and returns false.
            if (!await _owner!.PrepareModalService().ConfirmAsync("Привязка основного измерения уже существует, перезаписать?", "Перезаписать привязку"))
                return false;

            // Only the element, the type and the found id are needed to delete the old binding and
            // announce its removal.
            var pseudoBinding = CreatePseudoBinding(tob, bindingType, existingBindingId.Value);
            try
            {
                // As in the status version, the removal is published only after the delete returns
                // without throwing.
                await _dbService.DeleteBinding(pseudoBinding);
                await _mqService.PublishBindingRemoved(pseudoBinding);
            }
            catch (Exception ex)
            {
                _owner!.ShowToastError(ex.Message);
                return false;
            }
        }

        // The old main analog binding is already gone at this point, whatever this add returns.
        return await ExecuteAddTmBinding(tob, tmAddr, bindingType, orderIx);
    }

    /// <summary>
    /// Привязывает к элементу основную ТИИ.
    /// </summary>
    private async Task<bool> AddOrUpdateMainTmAccumBinding(Tob tob, TmAddr tmAddr, int orderIx)
    {
        // Same replace-then-add sequence, keyed on MainTmAccum.
        var bindingType = TobBindingType.MainTmAccum;
        var existingBindingId = await _dbService.FindTmBinding(tob, bindingType);
        if (existingBindingId.HasValue)
        {
            // Declining keeps the existing main accum binding and returns false.
            if (!await _owner!.PrepareModalService().ConfirmAsync("Привязка основного интегрального измерения уже существует, перезаписать?", "Перезаписать привязку"))
                return false;

            // The pseudo binding built here identifies the existing main accum binding for
            // deletion.
            var pseudoBinding = CreatePseudoBinding(tob, bindingType, existingBindingId.Value);
            try
            {
                // A throw from the delete or the publish ends the method with an error toast
                // before any add is attempted.
                await _dbService.DeleteBinding(pseudoBinding);
                await _mqService.PublishBindingRemoved(pseudoBinding);
            }
            catch (Exception ex)
            {
                _owner!.ShowToastError(ex.Message);
                return false;
            }
        }

        // Duplicate detection for the new address happens inside ExecuteAddTmBinding.
        return await ExecuteAddTmBinding(tob, tmAddr, bindingType, orderIx);
    }

    /// <summary>
    /// Привязывает к элементу дополнительную ТС/ТИ.
    /// </summary>
    /// <param name="tob">Элемент.</param>
    /// <param name="tmAddr">Адрес ТС/ТИ.</param>
    /// <param name="orderIx">Порядковый номер.</param>
    /// <param name="bindingType">Тип привязки (необязательно, по умочланию будет определено автоматически).</param>
    public async Task<bool> AddExtraTmBinding(Tob tob, TmAddr tmAddr, int orderIx, TobBindingType bindingType = TobBindingType.Undefined)
    {
        // Unlike the main and auto entry points, only two tag types are accepted here; an accum
        // address falls to the default branch and gets the error toast.
        if (tob is null || tmAddr == null)
            return false;
        switch (tmAddr.Type)
        {
            case TmType.TS:
                // The caller's bindingType is passed through unchanged; Undefined asks the helper
                // to work out the type from the tag class.
                return await AddExtraTmStatusBinding(tob, tmAddr, orderIx, bindingType);
            case TmType.TI:
                return await AddExtraTmAnalogBinding(tob, tmAddr, orderIx, bindingType);
            default:
                _owner!.ShowToastError("Можно привязать только сигнал или измерение");
                return false;
        }
    }

    /// <summary>
    /// Привязывает к элементу дополнительную ТС.
    /// </summary>
    private async Task<bool> AddExtraTmStatusBinding(Tob tob, TmAddr tmAddr, int orderIx, TobBindingType bindingType = TobBindingType.Undefined)
    {
        // A caller-supplied type is used as given without any class lookup; only Undefined
        // triggers the lookup below.
        if (bindingType == TobBindingType.Undefined)
        {
            // The tag object is built from the address alone and then filled by the API call, so
            // ClassId is read only after that await.
            var tmStatus = new TmStatus(tmAddr);
            await _api.UpdateTagPropertiesAndClassData(tmStatus);
            // If the class is missing, unknown, or matches no description in AllowedTmStatusTypes,
            // the binding falls back to UndefinedTmStatus.
            bindingType = TryGetTmStatusBindingType(tmStatus.ClassId, out var type) ? type : TobBindingType.UndefinedTmStatus;
        }

        return await ExecuteAddTmBinding(tob, tmAddr, bindingType, orderIx);
    }

    /// <summary>
    /// Привязывает к элементу дополнительную ТИ.
    /// </summary>
    private async Task<bool> AddExtraTmAnalogBinding(Tob tob, TmAddr tmAddr, int orderIx, TobBindingType bindingType = TobBindingType.Undefined)
    {
        // As in the status version, a caller-supplied type skips the class lookup.
        if (bindingType == TobBindingType.Undefined)
        {
            // Filled by the API call so that its ClassId can be matched against the analog class
            // dictionary.
            var tmAnalog = new TmAnalog(tmAddr);
            await _api.UpdateTagPropertiesAndClassData(tmAnalog);
            // AllowedTmAnalogTypes holds only UndefinedTmAnalog, so both a successful match and
            // the fallback produce UndefinedTmAnalog.
            bindingType = TryGetTmAnalogBindingType(tmAnalog.ClassId, out var type) ? type : TobBindingType.UndefinedTmAnalog;
        }

        return await ExecuteAddTmBinding(tob, tmAddr, bindingType, orderIx);
    }

    /// <summary>
    /// Привязывает к элементу ТС/ТИ/ТИИ, автоматичеки определяя тип привязки.
    /// При привязке ТС/ТИ вторым и следующим сигналом/измерением, привязка становится дополнительной.
    /// </summary>
    public async Task<bool> AddAutoTmBinding(Tob tob, TmAddr tmAddr, int orderIx)
    {
        // Null inputs return false silently. Unsupported tag types show the error toast.
        if (tob is null || tmAddr == null)
            return false;
        switch (tmAddr.Type)
        {
            case TmType.TS:
                return await AddAutoTmStatusBinding(tob, tmAddr, orderIx);
            case TmType.TI:
                return await AddAutoTmAnalogBinding(tob, tmAddr, orderIx);
            case TmType.TII:
                return await AddAutoTmAccumBinding(tob, tmAddr, orderIx);
            default:
                _owner!.ShowToastError("Можно привязать только сигнал или измерение");
                return false;
        }
    }

    /// <summary>
    /// Привязывает к элементу ТС, автоматически определяя тип привязки.
    /// </summary>
    private async Task<bool> AddAutoTmStatusBinding(Tob tob, TmAddr tmAddr, int orderIx)
    {
        // Fallback used when the class gives no type and the element already has a main status
        // binding.
        var bindingType = TobBindingType.UndefinedTmStatus;

        // запрашиваем тип для определения кадра ТС для самоконтроля привязки
        var tmStatus = new TmStatus(tmAddr);
        // ClassId is only available after this call has filled the tag.
        await _api.UpdateTagPropertiesAndClassData(tmStatus);

        // A class match takes precedence over the main slot. Trace: on an element with no main
        // status, a tag whose class name equals the description of ExtraTmCommand becomes
        // ExtraTmCommand; a tag with an unknown class becomes MainTmStatus; a second tag with an
        // unknown class becomes UndefinedTmStatus.
        if (TryGetTmStatusBindingType(tmStatus.ClassId, out var type))
            bindingType = type;
        // если это первый сигнал в привязке - привязываем его как основной
        else if (await _dbService.FindTmBinding(tob, TobBindingType.MainTmStatus) is null)
            bindingType = TobBindingType.MainTmStatus;

        // No confirmation is shown here, because this path never replaces an existing main
        // binding.
        return await ExecuteAddTmBinding(tob, tmAddr, bindingType, orderIx);
    }

    /// <summary>
    /// Привязывает к элементу ТИ, автоматически определяя тип привязки.
    /// </summary>
    private async Task<bool> AddAutoTmAnalogBinding(Tob tob, TmAddr tmAddr, int orderIx)
    {
        // Fallback used when the class gives no type and a main analog binding already exists.
        var bindingType = TobBindingType.UndefinedTmAnalog;

        // запрашиваем тип для определения кадра ТИ для самоконтроля привязки
        var tmAnalog = new TmAnalog(tmAddr);
        // Must run before TryGetTmAnalogBindingType, which reads the class id it fills in.
        await _api.UpdateTagPropertiesAndClassData(tmAnalog);

        // A class match yields UndefinedTmAnalog, the only allowed analog type, so even the first
        // analog tag of an element becomes main only when its class does not match.
        if (TryGetTmAnalogBindingType(tmAnalog.ClassId, out var type))
            bindingType = type;
        // если это первое измерение в привязке - привязываем его как основное
        else if (await _dbService.FindTmBinding(tob, TobBindingType.MainTmAnalog) is null)
            bindingType = TobBindingType.MainTmAnalog;

        return await ExecuteAddTmBinding(tob, tmAddr, bindingType, orderIx);
    }

    /// <summary>
    /// Привязывает к элементу ТИИ, автоматически определяя тип привязки.
    /// </summary>
    private async Task<bool> AddAutoTmAccumBinding(Tob tob, TmAddr tmAddr, int orderIx)
    {
        // Always uses MainTmAccum, with no check for an existing main accum and no confirmation.
        // The only duplicate guard is the same-address check in ExecuteAddTmBinding.
        return await ExecuteAddTmBinding(tob, tmAddr, TobBindingType.MainTmAccum, orderIx);
    }

    /// <summary>
    /// Выполняет привязку ТС/ТИ/ТИИ к элементу.
    /// </summary>
    private async Task<bool> ExecuteAddTmBinding(Tob tob, TmAddr tmAddr, TobBindingType bindingType, int orderIx)
    {
        // The duplicate check is keyed on element, address and type, so the same address bound
        // under a different type is not treated as a duplicate.
        var existingBindingId = await _dbService.FindTmBindingWithAddr(tob, tmAddr, bindingType);
        if (existingBindingId.HasValue)
        {
            // Uses an informational toast, not an error, and returns false.
            _owner!.ShowToast("Данная привязка уже существует");
            return false;
        }

        try
        {
            // Guid.Empty means storage did not create the binding; that case returns false without
            // any message.
            var bindingId = await _dbService.AddTmBinding(tob, tmAddr, bindingType, orderIx);
            if (bindingId == Guid.Empty)
                return false;

            // The pseudo binding identifies the new row for the event; it is not what the caller
            // receives, since the method returns a bool.
            var pseudoBinding = CreatePseudoBinding(tob, bindingType, bindingId);
            // The address's ToString output is used as the descriptive text of the added event.
            await _mqService.PublishBindingAdded(pseudoBinding, tmAddr.ToString()!);

            return true;
        }
        catch (Exception ex)
        {
            // Failures in either the add or the publish end here, so a throwing publish leaves the
            // binding stored but reports false.
            _owner!.ShowToastError(ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Обновляет адрес ТС/ТИ привязки.
    /// </summary>
    public async Task<bool> UpdateTmBindingAddr(TobBinding binding, TmAddr? tmAddr)
    {
        // A null binding or null address returns false without a message.
        if (binding is null || tmAddr is null)
            return false;

        try
        {
            // The address-changed event goes out only when storage reports that the update took
            // effect.
            if (await _dbService.UpdateTmBindingAddr(binding, tmAddr))
            {
                await _mqService.PublishBindingTmAddrChanged(binding, tmAddr);
                return true;
            }

            return false;
        }
        catch (Exception e)
        {
            // A throw from the update or from the publish both end in an error toast and false.
            _owner!.ShowToastError(e.Message);
            return false;
        }
    }

    /// <summary>
    /// Обновляет тип привязки ТС/ТИ.
    /// </summary>
    public async Task<bool> UpdateTmBindingType(Tob tob, TobBinding? binding)
    {
        // Null inputs return false before any database query or dialog.
        if (tob is null || binding is null)
            return false;

        // Built fresh on each call and handed to UpdateBindingType as the choices for the
        // selection dialog.
        var allowedTypes = new List<TobBindingType>();
        switch (binding.TmTag)
        {
            // Chosen by the runtime type of the bound tag. MainTmStatus is offered only while the
            // element has no main status binding. Trace: if one exists, the dialog lists just the
            // nine AllowedTmStatusTypes.
            case TmStatus _:
                // тип определяется по привязке
                if (await _dbService.FindTmBinding(tob, TobBindingType.MainTmStatus) is null)
                    allowedTypes.Add(TobBindingType.MainTmStatus);
                // Appended after the optional main type, so main, when offered, comes first in the
                // list.
                allowedTypes.AddRange(AllowedTmStatusTypes);
                break;
            // Analog offers at most two choices: MainTmAnalog, when no main analog exists, and
            // UndefinedTmAnalog.
            case TmAnalog _:
                // тип определяется по привязке
                if (await _dbService.FindTmBinding(tob, TobBindingType.MainTmAnalog) is null)
                    allowedTypes.Add(TobBindingType.MainTmAnalog);
                // AllowedTmAnalogTypes contributes only UndefinedTmAnalog.
                allowedTypes.AddRange(AllowedTmAnalogTypes);
                break;
            // Other tag types, and a null TmTag, which matches no type pattern, return false
            // without a dialog.
            default:
                return false;
        }

        // Everything from here on (dialog, storage update and event) happens in the shared
        // UpdateBindingType.
        return await UpdateBindingType(binding, allowedTypes);
    }

    /// <summary>
    /// Привязывает к элементу пользовательский список ТС/ТИ.
    /// </summary>
    /// <param name="tob">Элемент.</param>
    /// <param name="type">Тип привязки.</param>
    /// <param name="name">Наименование привязки (может быть не указано).</param>
    /// <param name="value">Значение (идентификатор списка).</param>
    /// <param name="orderIx">Порядковый номер.</param>
    public async Task<bool> AddTmTagListBinding(Tob tob, TobBindingType type, string name, string value, int orderIx)
    {
        // The value must parse as a Guid; otherwise the method returns false with no message.
        if (!Guid.TryParse(value, out var id))
            return false;

        // The given name is passed through; only null is later replaced by the list's stored name.
        return await AddTmTagListBinding(tob, id, orderIx, type, name);
    }

    /// <summary>
    /// Привязывает к элементу пользовательский список ТС/ТИ.
    /// </summary>
    /// <param name="tob">Элемент.</param>
    /// <param name="id">Идентификатор списка для привязки.</param>
    /// <param name="orderIx">Порядковый номер привязки.</param>
    /// <param name="bindingType">Тип привязки.</param>
    /// <param name="name">Наименование привязки (по умолчанию - наименование списка).</param>
    public async Task<bool> AddTmTagListBinding(Tob tob, Guid id, int orderIx,
        TobBindingType bindingType = TobBindingType.TmTagList, string? name = null)
    {
        // получаем базовые свойства списка
        var listName = await _dbService.GetTmTagListName(id);
        // A null name from storage is treated as the list not existing.
        if (listName is null)
        {
            _owner!.ShowToastError("Невозможно добавить привязку - список не найден в базе");
            return false;
        }

        // Only null is replaced. An empty or whitespace name is kept and then rejected by
        // AddNameValueBinding with its own toast.
        if (name is null)
            name = listName;

        // The list id is stored in its default Guid string form, so the same list always produces
        // the same value for the duplicate check.
        var bindingId = await AddNameValueBinding(tob, bindingType, name, id.ToString(), orderIx);
        // Guid.Empty covers validation failure, a duplicate and a storage error; each of these
        // already showed its own toast.
        if (bindingId == Guid.Empty)
            return false;

        // Identifies the newly stored list binding for the added event.
        var pseudoBinding = CreatePseudoBinding(tob, bindingType, bindingId);
        // The publish sits outside any try, so an exception here propagates to the caller after
        // the binding is already stored.
        await _mqService.PublishBindingAdded(pseudoBinding, "\"" + name + "\"");

        return true;
    }

    /// <summary>
    /// Обновляет наименование привязки пользовательского списка ТС/ТИ.
    /// </summary>
    public async Task<bool> UpdateTmTagListBindingName(TobBinding? binding, string? newName)
    {
        // Only the name is validated; the stored value, the list id, is written back unchanged
        // from the binding.
        if (string.IsNullOrWhiteSpace(newName))
        {
            _owner!.ShowToastError("Невозможно изменить привязку - не указано наименование");
            return false;
        }

        try
        {
            // Assumes a non-null binding; the value argument is the binding's current value, so
            // only the name can change.
            if (await _dbService.UpdateNameValueBinding(binding!, newName!, binding!.Value))
            {
                // The change text always names the new name, even when it equals the old one.
                await _mqService.PublishBindingEdited(binding, ", новое наименование - \"" + newName + "\"");
                return true;
            }

            return false;
        }
        catch (Exception e)
        {
            // Storage and publish exceptions both end here with false.
            _owner!.ShowToastError(e.Message);
            return false;
        }
    }

    /// <summary>
    /// Привязывает к элементу техническую информацию.
    /// </summary>
    public async Task<bool> AddTechBinding(Tob tob, string name, string value, int orderIx)
    {
        // Validation of name and value and the duplicate check happen inside AddNameValueBinding.
        var bindingType = TobBindingType.TechInfo;
        var bindingId = await AddNameValueBinding(tob, bindingType, name, value, orderIx);
        // Empty id means AddNameValueBinding already reported the reason.
        if (bindingId == Guid.Empty)
            return false;

        // Identifies the new tech binding for the added event.
        var pseudoBinding = CreatePseudoBinding(tob, bindingType, bindingId);
        // Publishing is outside any try, so a failure here propagates with the binding already
        // stored.
        await _mqService.PublishBindingAdded(pseudoBinding, $"\"{name}\" со значением \"{value}\"");

        return true;
    }

    /// <summary>
    /// Привязывает к элементу техническую информацию и возвращает полную привязку.
    /// </summary>
    public async Task<TobBinding?> AddTechBindingAndFetchIt(Tob tob, string name, string value, int orderIx)
    {
        // Same path as AddTechBinding, but the caller gets the binding object instead of a bool.
        var bindingType = TobBindingType.TechInfo;
        var bindingId = await AddNameValueBinding(tob, bindingType, name, value, orderIx);
        // Null tells the caller that nothing was stored; the reason was already shown as a toast.
        if (bindingId == Guid.Empty)
            return null;

        // Identifies the new tech binding for the added event.
        var pseudoBinding = CreatePseudoBinding(tob, bindingType, bindingId);
        // As in AddTechBinding, this publish is not wrapped in a try.
        await _mqService.PublishBindingAdded(pseudoBinding, $"\"{name}\" со значением \"{value}\"");
        // Built locally from the inputs and the new id, not read back from storage, so it holds
        // only Tob, Id, BindingType, Name and Value.
        return new TobBinding
        {
            Tob = tob,
            Id = bindingId,
            BindingType = bindingType,
            Name = name,
            Value = value
        };
    }

    /// <summary>
    /// Обновляет техническую информацию.
    /// </summary>
    public async Task<bool> UpdateTechBinding(TobBinding? binding, string? newName, string? newValue)
    {
        // Both name and value must be non-blank, checked in that order, before anything is
        // written.
        if (string.IsNullOrWhiteSpace(newName))
        {
            _owner!.ShowToastError("Невозможно изменить привязку - не указано наименование");
            return false;
        }

        // A blank value is rejected even when the name alone would have changed.
        if (string.IsNullOrWhiteSpace(newValue))
        {
            _owner!.ShowToastError("Невозможно изменить привязку - не указано значение");
            return false;
        }

        // Accumulates pieces that each begin with a comma. Trace: name unchanged, value changed
        // from "1" to "2", giving text that mentions only the new value "2". If nothing changed,
        // the text stays empty but the update and publish still run.
        var changesText = string.Empty;
        // Dereferences binding, so a null binding throws NullReferenceException here, outside the
        // try.
        if (newName != binding!.Name)
            changesText += ", новое наименование - \"" + newName + "\"";
        if (newValue != binding.Value)
            changesText += ", новое значение - \"" + newValue + "\"";

        try
        {
            // The event is sent only when storage reports that the update succeeded.
            if (await _dbService.UpdateNameValueBinding(binding, newName!, newValue!))
            {
                await _mqService.PublishBindingEdited(binding, changesText);
                return true;
            }

            return false;
        }
        catch (Exception e)
        {
            // Storage and publish exceptions end in an error toast and false.
            _owner!.ShowToastError(e.Message);
            return false;
        }
    }

    /// <summary>
    /// Привязывает к элементу документ.
    /// </summary>
    /// <param name="tob">Элемент.</param>
    /// <param name="type">Тип привязки.</param>
    /// <param name="name">Наименование привязки (может быть не указано).</param>
    /// <param name="value">Значение (идентификатор документа).</param>
    /// <param name="orderIx">Порядковый номер.</param>
    public async Task<bool> AddDocumentBinding(Tob tob, TobBindingType type, string name, string value, int orderIx)
    {
        // A non-Guid value returns false with no message.
        if (!Guid.TryParse(value, out var id))
            return false;

        // The name is passed through; null makes the Guid overload use the document's stored name.
        return await AddDocumentBinding(tob, id, orderIx, type, name);
    }

    /// <summary>
    /// Привязывает к элементу документ.
    /// </summary>
    /// <param name="tob">Элемент.</param>
    /// <param name="documentId">Идентификатор документа для привязки.</param>
    /// <param name="orderIx">Порядковый номер привязки.</param>
    /// <param name="bindingType">Тип привязки.</param>
    /// <param name="name">Наименование привязки (по умолчанию - наименование документа).</param>
    public async Task<bool> AddDocumentBinding(Tob tob, Guid documentId, int orderIx,
        TobBindingType bindingType = TobBindingType.Document, string? name = null)
    {
        // получаем базовые свойства документа
        var document = await _dbService.GetDocument(documentId);
        // A document missing from storage stops the add with an error toast.
        if (document is null)
        {
            _owner!.ShowToastError("Невозможно добавить привязку - документ не найден в базе");
            return false;
        }

        // Only null is replaced; a blank name reaches AddNameValueBinding and is rejected there.
        name ??= document.Name;

        // The document id is stored as its default Guid string, which is what the duplicate check
        // compares.
        var bindingId = await AddNameValueBinding(tob, bindingType, name, documentId.ToString(), orderIx);
        if (bindingId == Guid.Empty)
            return false;

        // Identifies the newly stored document binding for the added event.
        var pseudoBinding = CreatePseudoBinding(tob, bindingType, bindingId);
        // Not wrapped in a try; a publish exception reaches the caller after the binding is
        // stored.
        await _mqService.PublishBindingAdded(pseudoBinding, "\"" + name + "\"");

        return true;
    }

    /// <summary>
    /// Обновляет наименование привязки документа.
    /// </summary>
    public async Task<bool> UpdateDocumentBindingName(TobBinding? binding, string? newName)
    {
        // Only the name is validated; the stored document id is kept.
        if (string.IsNullOrWhiteSpace(newName))
        {
            _owner!.ShowToastError("Невозможно изменить привязку - не указано наименование");
            return false;
        }

        try
        {
            // The binding's current value is written back, so the document itself never changes
            // through this method.
            if (await _dbService.UpdateNameValueBinding(binding!, newName!, binding!.Value))
            {
                await _mqService.PublishBindingEdited(binding, ", новое наименование - \"" + newName + "\"");
                return true;
            }

            return false;
        }
        catch (Exception e)
        {
            // Storage and publish exceptions end here with false.
            _owner!.ShowToastError(e.Message);
            return false;
        }
    }

    /// <summary>
    /// Обновляет тип привязки документа.
    /// </summary>
    public async Task<bool> UpdateDocumentBindingType(TobBinding binding)
    {
        // Offers the document-kind types for the selection dialog.
        return await UpdateBindingType(binding, AllowedDocumentTypes);
    }

    /// <summary>
    /// Привязывает к элементу программу или документ для запуска.
    /// </summary>
    public async Task<bool> AddProcessBinding(Tob tob, string name, string filename, string arguments, int orderIx, TobBindingType bindingType = TobBindingType.Process)
    {
        // File name and arguments are stored as one value through ProcessUtil;
        // UpdateProcessBinding splits it with the matching ProcessUtil method to compare pieces.
        var bindingId = await AddNameValueBinding(tob, bindingType, name, ProcessUtil.JoinFilenameArguments(filename, arguments), orderIx);
        // Empty id means AddNameValueBinding already reported the failure.
        if (bindingId == Guid.Empty)
            return false;

        // Identifies the newly stored process binding for the added event.
        var pseudoBinding = CreatePseudoBinding(tob, bindingType, bindingId);
        // The event text names only the binding name and the file, not the arguments.
        await _mqService.PublishBindingAdded(pseudoBinding, $"\"{name}\" для запуска \"{filename}\"");

        return true;
    }

    /// <summary>
    /// Обновляет программу или документ для запуска.
    /// </summary>
    public async Task<bool> UpdateProcessBinding(TobBinding? binding, string? newName, string? newFilename, string? newArguments)
    {
        // Only the name and the file name are required; the arguments may be empty or null.
        if (string.IsNullOrWhiteSpace(newName))
        {
            _owner!.ShowToastError("Невозможно изменить привязку - не указано наименование");
            return false;
        }

        // Checked after the name, so a call with both blank reports only the name.
        if (string.IsNullOrWhiteSpace(newFilename))
        {
            _owner!.ShowToastError("Невозможно изменить привязку - не указано имя программы/файла");
            return false;
        }

        // Splits the stored value so that the file and the arguments can be compared separately
        // for the change text.
        var (filename, arguments) = ProcessUtil.SplitFilenameArguments(binding!.Value);
        // Collects one comma-led piece for each of name, file and arguments that differs; when
        // none differs, it stays empty.
        var changesText = string.Empty;
        if (newName != binding.Name)
            changesText += ", новое наименование - \"" + newName + "\"";
        if (newFilename != filename)
            changesText += ", новое имя программы/файла - \"" + newFilename + "\"";
        // Compared against the split arguments; a null new value differs from any non-null stored
        // arguments.
        if (newArguments != arguments)
            changesText += ", новые аргументы - \"" + newArguments + "\"";

        try
        {
            // Rejoins the new file and arguments in the same format that AddProcessBinding stored.
            if (await _dbService.UpdateNameValueBinding(binding, newName!, ProcessUtil.JoinFilenameArguments(newFilename!, newArguments!)))
            {
                await _mqService.PublishBindingEdited(binding, changesText);
                return true;
            }

            return false;
        }
        catch (Exception ex)
        {
            // Storage and publish failures both end here with false.
            _owner!.ShowToastError(ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Обновляет тип привязки программы или документа для запуска.
    /// </summary>
    public async Task<bool> UpdateProcessBindingType(TobBinding binding)
    {
        // Offers the process-kind types for the selection dialog.
        return await UpdateBindingType(binding, AllowedProcessTypes);
    }

    /// <summary>
    /// Привязывает к элементу JS-код или внешний скрипт.
    /// </summary>
    public async Task<bool> AddScriptBinding(Tob tob, string name, string functionName, string[] arguments, int orderIx,
        TobBindingType bindingType = TobBindingType.ExternalJScriptMagicBrackets)
    {
        // Function name and argument array are stored as one value, joined by CalcScriptExtensions.
        var bindingId = await AddNameValueBinding(tob, bindingType, name, CalcScriptExtensions.JoinFunctionNameArguments(functionName, arguments), orderIx);
        // Empty id means validation, the duplicate check or storage already failed and reported
        // why.
        if (bindingId == Guid.Empty)
            return false;

        // Identifies the newly stored script binding for the added event.
        var pseudoBinding = CreatePseudoBinding(tob, bindingType, bindingId);
        // The event text mentions the name and the function name but not the arguments.
        await _mqService.PublishBindingAdded(pseudoBinding, $"\"{name}\" с именем функции \"{functionName}\"");

        return true;
    }

    /// <summary>
    /// Обновляет JS-код.
    /// </summary>
    public async Task<bool> UpdateScriptBinding(TobBinding? binding, string? newName, string? newFunctionName, string[]? newArguments)
    {
        // The name and the function name are required; the arguments are not validated.
        if (string.IsNullOrWhiteSpace(newName))
        {
            _owner!.ShowToastError("Невозможно изменить привязку - не указано наименование");
            return false;
        }

        // A blank function name is reported only after the name has passed.
        if (string.IsNullOrWhiteSpace(newFunctionName))
        {
            _owner!.ShowToastError("Невозможно изменить привязку - не указано имя функции");
            return false;
        }

        // Only the function name from the split is compared. Trace: arguments changed, name and
        // function unchanged, so the arguments are saved and the edited event is published with
        // empty change text.
        var functionName = CalcScriptUtil.SplitFunctionArguments(binding!.Value).Item1;
        // Collects comma-led pieces only for a changed name or a changed function name.
        var changesText = string.Empty;
        if (newName != binding.Name)
            changesText += ", новое наименование - \"" + newName + "\"";
        if (newFunctionName != functionName)
            changesText += ", новое имя функции - \"" + newFunctionName + "\"";

        try
        {
            // Rejoins with the same CalcScriptExtensions method used when the binding was added.
            if (await _dbService.UpdateNameValueBinding(binding, newName!, CalcScriptExtensions.JoinFunctionNameArguments(newFunctionName!, newArguments!)))
            {
                await _mqService.PublishBindingEdited(binding, changesText);
                return true;
            }

            return false;
        }
        catch (Exception ex)
        {
            // Storage and publish failures end in an error toast and false.
            _owner!.ShowToastError(ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Обновляет тип привязки JS-кода или внешнего скрипта.
    /// </summary>
    public async Task<bool> UpdateScriptBindingType(TobBinding binding)
    {
        // Offers the script-kind types for the selection dialog.
        return await UpdateBindingType(binding, AllowedScriptTypes);
    }

    /// <summary>
    /// Привязывает к элементу метку на карте.
    /// </summary>
    public async Task<bool> AddMapBinding(Tob tob, string name, string placemarkId, int orderIx, TobBindingType bindingType = TobBindingType.MapPlacemark)
    {
        // The placemark id is checked only for Guid syntax and is then stored exactly as given,
        // not normalised.
        if (!Guid.TryParse(placemarkId, out _))
        {
            _owner!.ShowToastError("Невозможно добавить привязку - некорректный идентификатор метки");
            return false;
        }

        // Guid.Empty covers a blank name, a blank id, a duplicate or a storage error.
        var bindingId = await AddNameValueBinding(tob, bindingType, name, placemarkId, orderIx);
        if (bindingId == Guid.Empty)
            return false;

        // Identifies the newly stored map binding for the added event.
        var pseudoBinding = CreatePseudoBinding(tob, bindingType, bindingId);
        // Not inside a try, so a publish exception propagates after the binding is stored.
        await _mqService.PublishBindingAdded(pseudoBinding, "\"" + name + "\"");

        return true;
    }

    /// <summary>
    /// Обновляет привязку на карте.
    /// </summary>
    public async Task<bool> UpdateMapBinding(TobBinding? binding, string? newName, string? newPlacemarkId)
    {
        // Checks run in order: blank name, blank id, then malformed id; the first failure is the
        // one reported.
        if (string.IsNullOrWhiteSpace(newName))
        {
            _owner!.ShowToastError("Невозможно изменить привязку - не указано наименование");
            return false;
        }

        if (string.IsNullOrWhiteSpace(newPlacemarkId))
        {
            _owner!.ShowToastError("Невозможно изменить привязку - не указан идентификатор метки");
            return false;
        }

        // The same Guid syntax check as when adding, so an edit cannot store a malformed id.
        if (!Guid.TryParse(newPlacemarkId, out _))
        {
            _owner!.ShowToastError("Невозможно изменить привязку - некорректный идентификатор метки");
            return false;
        }

        // Change text is built from comparisons with the current name and value of the binding.
        var changesText = string.Empty;
        if (newName != binding!.Name)
            changesText += ", новое наименование - \"" + newName + "\"";
        // A changed placemark id is noted without its value.
        if (newPlacemarkId != binding.Value)
            changesText += ", новый идентификатор метки";

        try
        {
            // The new id string is stored as typed.
            if (await _dbService.UpdateNameValueBinding(binding, newName!, newPlacemarkId!))
            {
                await _mqService.PublishBindingEdited(binding, changesText);
                return true;
            }

            return false;
        }
        catch (Exception e)
        {
            // Storage and publish failures end here with false.
            _owner!.ShowToastError(e.Message);
            return false;
        }
    }

    /// <summary>
    /// Обновляет тип привязки на карте.
    /// </summary>
    public async Task<bool> UpdateMapBindingType(TobBinding binding)
    {
        // Offers the placemark types for the selection dialog.
        return await UpdateBindingType(binding, AllowedMapTypes);
    }

    /// <summary>
    /// Привязывает к элементу видео.
    /// </summary>
    public async Task<bool> AddVideoBinding(Tob tob, string name, string uri, int orderIx, TobBindingType bindingType = TobBindingType.VideoHls)
    {
        // The uri is checked only for being non-blank, inside AddNameValueBinding; no format check
        // happens.
        var bindingId = await AddNameValueBinding(tob, bindingType, name, uri, orderIx);
        if (bindingId == Guid.Empty)
            return false;

        // Identifies the newly stored video binding for the added event.
        var pseudoBinding = CreatePseudoBinding(tob, bindingType, bindingId);
        // The event text includes both the name and the uri.
        await _mqService.PublishBindingAdded(pseudoBinding, $"\"{name}\" для адреса видео \"{uri}\"");

        return true;
    }

    /// <summary>
    /// Обновляет видео.
    /// </summary>
    public async Task<bool> UpdateVideoBinding(TobBinding? binding, string? newName, string? newUri)
    {
        // Name and uri must both be non-blank before the update.
        if (string.IsNullOrWhiteSpace(newName))
        {
            _owner!.ShowToastError("Невозможно изменить привязку - не указано наименование");
            return false;
        }

        if (string.IsNullOrWhiteSpace(newUri))
        {
            _owner!.ShowToastError("Невозможно изменить привязку - не указан адрес видео");
            return false;
        }

        // The string comparisons are ordinal and case-sensitive, so a change in case alone counts
        // as a change.
        var changesText = string.Empty;
        if (newName != binding!.Name)
            changesText += ", новое наименование - \"" + newName + "\"";
        if (newUri != binding.Value)
            changesText += ", новый адрес видео - \"" + newUri + "\"";

        try
        {
            // The new uri replaces the stored value directly.
            if (await _dbService.UpdateNameValueBinding(binding, newName!, newUri!))
            {
                await _mqService.PublishBindingEdited(binding, changesText);
                return true;
            }

            return false;
        }
        catch (Exception e)
        {
            // Storage and publish failures end here with false.
            _owner!.ShowToastError(e.Message);
            return false;
        }
    }

    /// <summary>
    /// Обновляет тип привязки видео.
    /// </summary>
    public async Task<bool> UpdateVideoBindingType(TobBinding binding)
    {
        // Offers the video types for the selection dialog.
        return await UpdateBindingType(binding, AllowedVideoTypes);
    }

    /// <summary>
    /// Привязывает к элементу информацию в формате "Имя-Значение".
    /// </summary>
    private async Task<Guid> AddNameValueBinding(Tob tob, TobBindingType type, string name, string value, int orderIx)
    {
        // Shared by every name/value kind. Guid.Empty is the single failure signal; a toast has
        // already been shown for every failing case except a storage call that returns Guid.Empty
        // itself.
        if (string.IsNullOrWhiteSpace(name))
        {
            _owner!.ShowToastError("Невозможно добавить привязку - не указано наименование");
            return Guid.Empty;
        }

        // The value is checked after the name, so one call reports at most one problem.
        if (string.IsNullOrWhiteSpace(value))
        {
            _owner!.ShowToastError("Невозможно добавить привязку - не указано значение");
            return Guid.Empty;
        }

        // A duplicate means the same element, type, name and value; the same name with a different
        // value is stored as a separate binding.
        var existingBindingId = await _dbService.FindNameValueBinding(tob, type, name, value);
        if (existingBindingId.HasValue)
        {
            // An informational toast rather than an error, but callers still receive Guid.Empty
            // and return false.
            _owner!.ShowToast("Данная привязка уже существует");
            return Guid.Empty;
        }

        try
        {
            // The id comes straight from storage, and callers treat Guid.Empty from here as
            // failure as well.
            return await _dbService.AddNameValueBinding(tob, type, name, value, orderIx);
        }
        catch (Exception ex)
        {
            _owner!.ShowToastError(ex.Message);
            return Guid.Empty;
        }
    }

    /// <summary>
    /// Привязывает к элементу родительский элемент.
    /// </summary>
    public async Task<bool> AddOrUpdateParentBinding(Tob tob, Tob parentTob)
    {
        // Null inputs return false silently.
        if (tob is null || parentTob is null)
            return false;

        // Used both to remove the old parent binding and to announce the new one.
        var bindingType = TobBindingType.ParentTob;

        // для родительского элемента возможна только одна привязка, проверяем ее наличие
        var existingBindingId = await _dbService.FindParentBinding(tob);
        // The lookup is by element only, regardless of which parent it points to.
        if (existingBindingId.HasValue)
        {
            // If the user declines, the existing parent binding is kept and false is returned.
            if (!await _owner!.PrepareModalService().ConfirmAsync("Привязка к модели уже существует, перезаписать?", "Перезаписать привязку"))
                return false;

            // Only the element, the type and the id are needed to delete the old binding and
            // publish its removal.
            var existingPseudoBinding = CreatePseudoBinding(tob, bindingType, existingBindingId.Value);
            try
            {
                // If this throws, neither the removal event nor the new parent binding follows.
                await _dbService.DeleteBinding(existingPseudoBinding);
                await _mqService.PublishBindingRemoved(existingPseudoBinding);
            }
            catch (Exception e)
            {
                _owner!.ShowToastError(e.Message);
                return false;
            }
        }

        try
        {
            // Guid.Empty from storage returns false without a toast; by then the old parent
            // binding may already be deleted.
            var bindingId = await _dbService.AddParentBinding(tob, parentTob);
            if (bindingId == Guid.Empty)
                return false;

            var pseudoBinding = CreatePseudoBinding(tob, bindingType, bindingId);
            // The event text uses the parent element's display name in quotes.
            await _mqService.PublishBindingAdded(pseudoBinding, "\"" + parentTob.GetDisplayName() + "\"");

            return true;
        }
        catch (Exception e)
        {
            // Errors from the add or its publish end here; any earlier deletion is not undone.
            _owner!.ShowToastError(e.Message);
            return false;
        }
    }

    /// <summary>
    /// Обновляет тип привязки.
    /// </summary>
    private async Task<bool> UpdateBindingType(TobBinding? binding, IEnumerable<TobBindingType> allowedTypes)
    {
        // A null binding returns false before the dialog is shown.
        if (binding is null)
            return false;

        // Keys are the enum's int values and labels are the enum descriptions. Each allowed type
        // must appear only once, because Dictionary.Add throws on a repeated key.
        var values = new Dictionary<int, string>();
        allowedTypes.ForEach((t, _) => values.Add((int) t, t.GetDescription()));

        // Stays 0 unless the dialog's callback runs; a confirmed dialog is expected to have
        // supplied a value through it.
        int selectedType = 0;
        // The callback writes the chosen key into selectedType, and the bool result tells whether
        // the user confirmed.
        var result = await _owner!.PrepareModalService().TrySelectAsync(selectedValue => selectedType = selectedValue, new SelectDialogOptions
        {
            Title = "Выбор типа",
            Content = "Выберите новый тип привязки",
            OkButtonContent = "Изменить тип",
            Values = values
        });
        // A cancelled dialog leaves the binding untouched.
        if (!result)
            return false;

        // Casts the chosen key back to the enum. Trace: selecting the entry added for VideoRtsp
        // yields (int)VideoRtsp, which casts back to VideoRtsp.
        var newType = (TobBindingType) selectedType;
        try
        {
            // The type-changed event is sent only when storage reports the update.
            if (await _dbService.UpdateBindingType(binding, newType))
            {
                await _mqService.PublishBindingTypeChanged(binding, newType);
                return true;
            }

            return false;
        }
        catch (Exception e)
        {
            // Storage and publish exceptions end in an error toast and false.
            _owner!.ShowToastError(e.Message);
            return false;
        }
    }

    /// <summary>
    /// Удаляет привязку.
    /// </summary>
    public async Task<bool> DeleteBinding(TobBinding binding)
    {
        // A null binding returns false silently.
        if (binding is null)
            return false;

        try
        {
            // Removal is published only when storage reports that it deleted something.
            if (await _dbService.DeleteBinding(binding))
            {
                await _mqService.PublishBindingRemoved(binding);
                return true;
            }

            return false;
        }
        catch (Exception e)
        {
            // Storage and publish failures end here with false.
            _owner!.ShowToastError(e.Message);
            return false;
        }
    }

    /// <summary>
    /// Удаляет все привязки элемента.
    /// </summary>
    /// <param name="tob">Элемент</param>
    /// <returns>Количество удаленных привязок.</returns>
    public async Task<int> DeleteAllElementBindings(Tob tob)
    {
        // A null element returns 0 without a message.
        if (tob is null)
            return 0;

        // Carries only the element, with type Undefined and an empty id, as the subject of the
        // removed-all event.
        var pseudoBinding = CreatePseudoBinding(tob);
        try
        {
            // The count is returned as reported, and the event is published even when the count is
            // 0.
            var count = await _dbService.DeleteAllElementBindings(tob);
            await _mqService.PublishBindingRemovedAll(pseudoBinding);
            return count;
        }
        catch (Exception ex)
        {
            // On any exception the caller sees 0, the same result as when nothing was deleted.
            _owner!.ShowToastError(ex.Message);
            return 0;
        }
    }

    /// <summary>
    /// Определяет тип привязки ТС по ее классу.
    /// </summary>
    /// <param name="classId">Идентификатор класса ТС.</param>
    /// <param name="tmStatusType">Тип привязки кадра ТС.</param>
    /// <returns>true, если тип привялки определен.</returns>
    private bool TryGetTmStatusBindingType(byte? classId, out TobBindingType tmStatusType)
    {
        // Set first so that every false path leaves it as Undefined.
        tmStatusType = TobBindingType.Undefined;
        // A null class id, or an id absent from the infrastructure's status class dictionary,
        // means no type.
        if (!classId.HasValue || !_infr.DataContext.TmStatusesClasses.TryGetValue(classId.Value, out var tmStatusClass))
            return false;

        // Matching compares each allowed type's description with the class name by exact ordinal
        // equality; the first match in array order wins.
        foreach (var bindingType in AllowedTmStatusTypes)
            if (bindingType.GetDescription() == tmStatusClass.Name)
            {
                tmStatusType = bindingType;
                return true;
            }

        // A class whose name matches no description is reported as unresolved, and callers then
        // apply their own fallback.
        return false;
    }

    /// <summary>
    /// Определяет тип привязки ТИ по ее классу.
    /// </summary>
    /// <param name="classId">Идентификатор класса ТИ.</param>
    /// <param name="tmAnalogType">Тип привязки кадра ТИ.</param>
    /// <returns>true, если тип привялки определен.</returns>
    private bool TryGetTmAnalogBindingType(byte? classId, out TobBindingType tmAnalogType)
    {
        // Set first so that every false path leaves it as Undefined.
        tmAnalogType = TobBindingType.Undefined;
        // Uses the analog class dictionary; a missing or unknown class id means no type.
        if (!classId.HasValue || !_infr.DataContext.TmAnalogsClasses.TryGetValue(classId.Value, out var tmAnalogClass))
            return false;

        // With one allowed analog type, the only possible match is UndefinedTmAnalog.
        foreach (var bindingType in AllowedTmAnalogTypes)
            if (bindingType.GetDescription() == tmAnalogClass.Name)
            {
                tmAnalogType = bindingType;
                return true;
            }

        // No description matched the class name, so the caller keeps its fallback type.
        return false;
    }

    /// <summary>
    /// Открывает в приложении историю привязок элемента.
    /// </summary>
    public async Task OpenBindingsHistory(Tob tob)
    {
        // Created through the infrastructure container and then given its input; the
        // null-forgiving operator assumes creation succeeded.
        var historyDocument = _infr.MakeDocumentByIoC<ISchemeBindingsHistory>();
        // The element must be set before the document is shown, since it is the input the history
        // is for.
        historyDocument!.SetInput(tob);

        // The returned task follows the modal display shown through the owner's modal service.
        await _owner!.PrepareModalService().ShowAsync(historyDocument);
    }

    /// <summary>
    /// Возвращает true, если коллекция привязок содержит привязку к родительскому элементу.
    /// </summary>
    public static bool HasParentBinding(IReadOnlyCollection<TobBinding> bindings) =>
        bindings.Any(b => b.BindingType == TobBindingType.ParentTob && b.ParentTob is not null);

    /// <summary>
    /// Возвращает true, если коллекция привязок содержит привязку к основной ТС.
    /// </summary>
    public static bool HasMainTmStatusBinding(IReadOnlyCollection<TobBinding> bindings) =>
        bindings.Any(b => b.BindingType == TobBindingType.MainTmStatus && b.TmTag is not null);

    /// <summary>
    /// Возвращает true, если коллекция привязок содержит привязку к основной ТИ.
    /// </summary>
    public static bool HasMainTmAnalogBinding(IReadOnlyCollection<TobBinding> bindings) =>
        bindings.Any(b => b.BindingType == TobBindingType.MainTmAnalog && b.TmTag is not null);

    /// <summary>
    /// Возвращает true, если коллекция привязок содержит привязку к основной ТИИ.
    /// </summary>
    public static bool HasMainTmAccumBinding(IReadOnlyCollection<TobBinding> bindings) =>
        bindings.Any(b => b.BindingType == TobBindingType.MainTmAccum && b.TmTag is not null);

    /// <summary>
    /// Возвращает true, если коллекция привязок содержит привязку к дополнительной ТС/ТИ.
    /// </summary>
    public static bool HasExtraBinding(IReadOnlyCollection<TobBinding> bindings) =>
        bindings.Any(b => b.BindingType != TobBindingType.MainTmStatus
            && b.BindingType != TobBindingType.MainTmAnalog
            && b.BindingType != TobBindingType.MainTmAccum
            && b.BindingType != TobBindingType.ParentTob);

    /// <summary>
    /// Возвращает true, если коллекция привязок содержит привязку к ТС/ТИ с указанным адресом.
    /// </summary>
    public static bool HasSpecificTmAddrBinding(IReadOnlyCollection<TobBinding> bindings, TmAddr tmAddr)
    {
        // Compares the address triple and also the tag type, so a status and an analog at the same
        // triple are different bindings.
        var (ch, rtu, point) = tmAddr.GetTupleShort();
        // Bindings with no tag, such as name/value or parent bindings, are skipped before their
        // address is read.
        return bindings.Any(b => b.TmTag is not null && b.TmTag.TmAddr.Equals(ch, rtu, point) && b.TmTag.Type == tmAddr.Type);
    }

    /// <summary>
    /// Возвращает true, если коллекция привязок содержит привязку к элементу с указанным адресом.
    /// </summary>
    public static bool HasSpecificParentTobBinding(IReadOnlyCollection<TobBinding> bindings, Tob parentTob)
    {
        // Compares by the element's integer address triple; a binding with no parent element
        // yields null, which the == true test counts as no match.
        var (scheme, type, obj) = parentTob.GetTupleInt();
        return bindings.Any(b => b.ParentTob?.IsAddrEqual(scheme, type, obj) == true);
    }

    /// <summary>
    /// Создает фейковую привязку с указанными параметрами.
    /// </summary>
    private static TobBinding CreatePseudoBinding(Tob tob, TobBindingType type = TobBindingType.Undefined, Guid? id = null)
    {
        // Id defaults to Guid.Empty when none is given. Only Tob, Id and BindingType are set,
        // which is all that the deletes and events in this class use.
        return new TobBinding
        {
            Tob = tob,
            Id = id ?? Guid.Empty,
            BindingType = type
        };
    }

    #endregion

    #region Внутренние константы

    /// <summary>
    /// Доступные типы привязок ТС.
    /// </summary>
    public static readonly TobBindingType[] AllowedTmStatusTypes =
    {
        TobBindingType.ExtraTmConfirmationControl,
        TobBindingType.ExtraTmCommand,
        TobBindingType.ExtraTmTrafficLightState,
        TobBindingType.ExtraTmState,
        TobBindingType.UndefinedTmStatus,
        TobBindingType.ExtraTmCmdGroup,
        TobBindingType.ExtraTmCmdNav,
        TobBindingType.ExtraTmCmdEarthSwitch,
        TobBindingType.ExtraTmState3
    };

    /// <summary>
    /// Доступные типы привязок ТИ.
    /// </summary>
    private static readonly TobBindingType[] AllowedTmAnalogTypes =
    {
        TobBindingType.UndefinedTmAnalog
    };

    /// <summary>
    /// Доступные типы привязок документа.
    /// </summary>
    private static readonly TobBindingType[] AllowedDocumentTypes =
    {
        TobBindingType.Document,
        TobBindingType.ExtraNameValue,
        TobBindingType.ExtraTmTagList,
        TobBindingType.ExtraScheme,
        TobBindingType.ExtraSchemeNoZoom,
        TobBindingType.ExtraSchemeZoom,
        TobBindingType.ExtraDictionary,
        TobBindingType.ExtraJournal,
        TobBindingType.ExtraReport,
        TobBindingType.ExtraWebReport
    };

    /// <summary>
    /// Доступные типы привязок программы или документа для запуска.
    /// </summary>
    private static readonly TobBindingType[] AllowedProcessTypes =
    {
        TobBindingType.Process,
        TobBindingType.ProcessArguments,
        TobBindingType.ProcessTemplated
    };

    /// <summary>
    /// Доступные типы привязок скрипта.
    /// </summary>
    private static readonly TobBindingType[] AllowedScriptTypes =
    {
        TobBindingType.ExternalJScript,
        TobBindingType.ExternalJScriptMagicBrackets,
        TobBindingType.JScript,
        TobBindingType.ExternalJScriptCustomHost
    };

    /// <summary>
    /// Доступные типы привязок видео.
    /// </summary>
    private static readonly TobBindingType[] AllowedVideoTypes =
    {
        TobBindingType.VideoHls,
        TobBindingType.VideoRtsp,
        TobBindingType.VideoVlc
    };

    /// <summary>
    /// Доступные типы привязок метки на карте.
    /// </summary>
    private static readonly TobBindingType[] AllowedMapTypes =
    {
        TobBindingType.MapPlacemark,
        TobBindingType.MapPlacemarkCircle,
        TobBindingType.MapPlacemarkVoronoy
    };

    #endregion
}
