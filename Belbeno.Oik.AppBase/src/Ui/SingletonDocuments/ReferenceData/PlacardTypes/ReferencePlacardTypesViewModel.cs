/*
 * Shows the placard types read from the database service and lets the user add, edit and delete
 * them through a modal editor. Each change is written to the database first and then announced
 * through the message-queue service. After that the list is reloaded and a toast says the change
 * applies at the next login. Errors and dialogs go through the owner, so SetOwner has to be called
 * before the section is activated or any command runs. The handlers are async void, so each await
 * on a service is wrapped in try/catch, and a failure becomes an error toast instead of escaping
 * the handler.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Tin.Core;

namespace AppBaseNs.Ui.SingletonDocuments.ReferenceData.PlacardTypes;

/// <summary>
/// Представление-модель справочника типов плакатов.
/// </summary>
[Export(typeof(IReferencePlacardTypes))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class ReferencePlacardTypesViewModel
    : Document, IReferencePlacardTypes
{
    /// <summary>
    /// Провайдер инфраструктурных сервисов приложения.
    /// </summary>
    private readonly IInfrastructure _infr;

    /// <summary>
    /// Владелец секции типов плакатов.
    /// </summary>
    private IReferenceDataDocument _owner;

    /// <summary>
    /// Заголовок секции типов плакатов.
    /// </summary>
    public string Title => "Типы плакатов";

    /// <summary>
    /// Признак выполнения операции.
    /// </summary>
    private bool _isBusy = false;

    /// <summary>
    /// Признак выполнения операции.
    /// </summary>
    public bool IsBusy
    {
        get => _isBusy;
        private set => this.SetPropertyValue(ref _isBusy, value);
    }

    /// <summary>
    /// Типы плакатов.
    /// </summary>
    public BindableCollection<PlacardType> PlacardTypes { get; } = new BindableCollection<PlacardType>();

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="infr">Провайдер инфраструктурных сервисов приложения.</param>
    [ImportingConstructor]
    public ReferencePlacardTypesViewModel(IInfrastructure infr) : base()
    {
        _infr = infr;
        DisplayName = "Типы плакатов";
    }

    /// <summary>
    /// Устанавливает владельца секции типов плакатов.
    /// </summary>
    /// <param name="owner">Владелец секции типов плакатов.</param>
    /// <returns>Секция со владельцем.</returns>
    public IReferenceSection SetOwner(IReferenceDataDocument owner)
    {
        _owner = owner;

        return this;
    }

    /// <summary>
    /// Перезагружает типы плакатов при активации секции.
    /// </summary>
    protected override void OnActivate()
    {
        base.OnActivate();
        // Reloads on every activation, so coming back to the section shows what is in the database
        // at that moment.
        LoadPlacardTypes();
    }

    /// <summary>
    /// Добавляет новый тип плаката.
    /// </summary>
    public async void AddPlacardType()
    {
        int idToAdd;
        try
        {
            // The database service proposes the id, but the user can change it in the editor. The
            // editor rejects an id that is already taken.
            idToAdd = await _infr.DbService.GetNextPlacardTypeId();
        }
        catch (Exception e)
        {
            _owner.ShowToastError(e.Message);

            return;
        }

        var newPlacardType = new PlacardType
        {
            Id = idToAdd,
            Action = PlacardAction.None,
            Priority = 0,
        };

        // A new editor instance is created for each dialog because the editor is exported as
        // NonShared. No state is left over from the previous session.
        var editor = _infr.MakeDocumentByIoC<IPlacardTypeEditor>()
            .SetInput(newPlacardType, true)
            .SetOwner(_owner);

        // The result is true only when the editor closed through DoOk after all its checks passed.
        // Cancelling returns false and nothing is stored.
        if (!await _owner.GetRelevantModalService().ShowAsync(editor, "Новый тип плаката"))
        {
            return;
        }

        try
        {
            await _infr.DbService.CreatePlacardType(editor.PlacardType);
            // Publishing happens only after the database insert has succeeded, using the id and
            // display name the user entered.
            await _infr.MqService.PublishPlacardTypeAdded(
                editor.PlacardType.Id,
                GetPlacardTypeName(editor.PlacardType));
            LoadPlacardTypes();
            _owner.ShowToast("Тип плаката добавлен, изменения вступят в силу при следующем входе в систему");
        }
        catch (Exception e)
        {
            _owner.ShowToastError(e.Message);
        }
    }

    /// <summary>
    /// Редактирует тип плаката.
    /// </summary>
    /// <param name="placardType">Редактируемый тип плаката.</param>
    public async void EditPlacardType(PlacardType placardType)
    {
        if (placardType == null)
        {
            return;
        }

        // The editor gets a copy, so changes made in a dialog that is then cancelled never reach
        // the item shown in the list. The copy shares the icon array, but the editor replaces that
        // array instead of writing into it.
        var source = new PlacardType
        {
            Id = placardType.Id,
            Name = placardType.Name,
            Action = placardType.Action,
            Icon = placardType.Icon,
            Priority = placardType.Priority,
        };

        var editor = _infr.MakeDocumentByIoC<IPlacardTypeEditor>()
            .SetInput(source, false)
            .SetOwner(_owner);

        var promptTitle = string.IsNullOrWhiteSpace(placardType.Name)
            ? placardType.Id.ToString()
            : placardType.Name;
        if (!await _owner.GetRelevantModalService().ShowAsync(editor, promptTitle))
        {
            return;
        }

        // If nothing changed, the method skips the database update, the message and the toast.
        if (IsSamePlacardType(editor.PlacardType, placardType))
        {
            return;
        }

        try
        {
            // The original id is passed separately because the editor may have changed
            // PlacardType.Id. The stored row is still found by its old key.
            await _infr.DbService.UpdatePlacardType(editor.PlacardType, placardType.Id);
            // The message carries both the new and the old id and name, so receivers can tell a
            // renamed or renumbered type.
            await _infr.MqService.PublishPlacardTypeEdited(
                editor.PlacardType.Id,
                GetPlacardTypeName(editor.PlacardType),
                placardType.Id,
                GetPlacardTypeName(placardType));
            LoadPlacardTypes();
            _owner.ShowToast("Тип плаката изменен, изменения вступят в силу при следующем входе в систему");
        }
        catch (Exception e)
        {
            _owner.ShowToastError(e.Message);
        }
    }

    /// <summary>
    /// Удаляет тип плаката.
    /// </summary>
    /// <param name="placardType">Удаляемый тип плаката.</param>
    public async void DeletePlacardType(PlacardType placardType)
    {
        if (placardType == null)
        {
            return;
        }

        try
        {
            // Deleting is refused while placards of this type are still in use. The check runs
            // before the confirmation dialog, so the user is not asked for nothing.
            var usageCount = await _infr.DbService.GetPlacardTypeUsageCount(placardType.Id);
            if (usageCount > 0)
            {
                _owner.ShowToastError(
                    $"Невозможно удалить тип плаката. Сначала снимите установленные на схеме плакаты: {usageCount}");
                return;
            }
        }
        catch (Exception e)
        {
            _owner.ShowToastError(e.Message);

            return;
        }

        var confirm = await _owner.GetRelevantModalService().ConfirmAsync(
            $"Подтвердите удаление типа плаката \"{placardType.Name}\"",
            "Удалить тип плаката");

        if (!confirm)
        {
            return;
        }

        try
        {
            await _infr.DbService.DeletePlacardType(placardType);
            await _infr.MqService.PublishPlacardTypeRemoved(
                placardType.Id,
                GetPlacardTypeName(placardType));
            LoadPlacardTypes();
            _owner.ShowToast("Тип плаката удален, изменения вступят в силу при следующем входе в систему");
        }
        catch (Exception e)
        {
            _owner.ShowToastError(e.Message);
        }
    }

    /// <summary>
    /// Проверяет, что тип плаката не изменился.
    /// </summary>
    /// <param name="left">Левый тип плаката.</param>
    /// <param name="right">Правый тип плаката.</param>
    /// <returns>Признак, что тип плаката не изменился.</returns>
    private static bool IsSamePlacardType(PlacardType left, PlacardType right)
    {
        // Icons are compared byte by byte, and null counts as an empty array. A null icon and a
        // zero-length icon are therefore treated as unchanged.
        return left.Id == right.Id &&
               left.Name == right.Name &&
               left.Action == right.Action &&
               left.Priority == right.Priority &&
               (left.Icon ?? Array.Empty<byte>()).SequenceEqual(right.Icon ?? Array.Empty<byte>());
    }

    /// <summary>
    /// Возвращает отображаемое имя типа плаката.
    /// </summary>
    /// <param name="placardType">Тип плаката.</param>
    /// <returns>Название типа плаката.</returns>
    private static string GetPlacardTypeName(PlacardType placardType)
    {
        // A type with id 7 and a blank name is shown as "№7".
        return string.IsNullOrWhiteSpace(placardType.Name)
            ? $"№{placardType.Id}"
            : placardType.Name;
    }

    /// <summary>
    /// Загружает типы плакатов.
    /// </summary>
    private async void LoadPlacardTypes()
    {
        IsBusy = true;
        // The list is cleared before the query, so if loading fails it stays empty instead of
        // showing stale entries.
        PlacardTypes.Clear();

        try
        {
            var placardTypes = await _infr.DbService.GetPlacardTypes();
            PlacardTypes.AddRange(placardTypes);
        }
        catch (Exception e)
        {
            _owner.ShowToastError(e.Message);
        }
        finally
        {
            // The finally block resets the busy flag whether loading succeeds or fails.
            IsBusy = false;
        }
    }
}
