using System;
using System.ComponentModel.Composition;
using System.Linq.Expressions;
using System.Windows;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Utils;
using Svg.Skia;
using SkiaSharp;

namespace AppBaseNs.Ui.SingletonDocuments.ReferenceData.PlacardTypes;

/// <summary>
/// Редактор типа плаката.
/// </summary>
[Export(typeof(IPlacardTypeEditor))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class PlacardTypeEditorViewModel
    : Document, IPlacardTypeEditor
{
    /// <summary>
    /// Максимальная ширина иконки.
    /// </summary>
    private const float MaxIconWidth = 200f;

    /// <summary>
    /// Максимальная высота иконки.
    /// </summary>
    private const float MaxIconHeight = 80f;

    /// <summary>
    /// Интерфейс инфраструктурного сервиса приложения.
    /// </summary>
    private readonly IInfrastructure _infr;

    /// <summary>
    /// Владелец редактора типов плакатов.
    /// </summary>
    private IReferenceDataDocument _owner;

    /// <summary>
    /// Тип плаката.
    /// </summary>
    public PlacardType PlacardType { get; private set; }

    /// <summary>
    /// Действия для выбора типа плаката.
    /// </summary>
    public IObservableCollection<PlacardActionOption> Actions { get; }

    /// <summary>
    /// Является ли тип плаката новым.
    /// </summary>
    public bool IsNew { get; private set; }

    /// <summary>
    /// Id the type had when the editor opened, used to tell a changed id from the stored one.
    /// </summary>
    private int _originalId;

    /// <summary>
    /// Был ли изменён идентификатор типа плаката.
    /// </summary>
    public bool IsIdChanged => PlacardType.Id != _originalId;

    /// <summary>
    /// Задана ли иконка типа плаката.
    /// </summary>
    public bool HasIcon => PlacardType.Icon != null && PlacardType.Icon.Length > 0;

    /// <summary>
    /// Иконка типа плаката.
    /// </summary>
    public byte[] Icon
    {
        get => PlacardType.Icon;
        private set
        {
            PlacardType.Icon = value;
            this.NotifyOfPropertyChange(nameof(Icon));
            // HasIcon is derived from the icon bytes, so it needs its own notification for bound
            // controls to update.
            NotifyOfPropertyChange<bool>(() => HasIcon);
        }
    }

    /// <summary>
    /// Текст кнопки ОК.
    /// </summary>
    public string OkButtonContent =>
        IsNew ? "Добавить тип" : "Сохранить изменения";

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="infr">Инфраструктурный сервис приложения.</param>
    [ImportingConstructor]
    public PlacardTypeEditorViewModel(IInfrastructure infr) : base()
    {
        _infr = infr;
        Actions = new BindableCollection<PlacardActionOption>(PlacardActionOption.CreateCollection());
        DisplayName = "Тип плаката";
    }

    /// <summary>
    /// Устанавливает входные данные.
    /// </summary>
    /// <param name="placardType">Тип плаката.</param>
    /// <param name="isNew">Является ли плакат новым.</param>
    /// <returns>Редактор со входными данными.</returns>
    public IPlacardTypeEditor SetInput(PlacardType placardType, bool isNew)
    {
        PlacardType = placardType;
        IsNew = isNew;
        _originalId = placardType.Id;

        return this;
    }

    /// <summary>
    /// Устанавливает владельца модального редактора типа плаката.
    /// </summary>
    /// <param name="owner">Владелец редактора типов плакатов.</param>
    /// <returns>Редактор со владельцем.</returns>
    public IPlacardTypeEditor SetOwner(IReferenceDataDocument owner)
    {
        _owner = owner;

        return this;
    }

    /// <summary>
    /// Загружает иконку из SVG-файла с диска.
    /// </summary>
    public void LoadIconFromFile()
    {
        if (!_infr.TryGetOpenFileName("svg", "Svg|*.svg", null, out var filename))
        {
            return;
        }

        SetIconFromFile(filename);
    }

    /// <summary>
    /// Загружает иконку из файла, сброшенного на форму.
    /// </summary>
    /// <param name="eventArgs">Аргументы события перетаскивания.</param>
    public void SetIconFromFileDragDrop(DragEventArgs eventArgs)
    {
        if (!eventArgs.Data.GetDataPresent(DataFormats.FileDrop))
        {
            return;
        }

        // Only the first dropped file is used; any others are ignored.
        if (eventArgs.Data.GetData(DataFormats.FileDrop) is not string[] { Length: > 0 } filenames)
        {
            return;
        }

        // Handled is set only once a usable file list exists, so other drops keep their default
        // handling.
        eventArgs.Handled = true;
        SetIconFromFile(filenames[0]);
    }

    /// <summary>
    /// Устанавливает иконку из файла.
    /// </summary>
    /// <param name="filename">Имя файла.</param>
    private void SetIconFromFile(string filename)
    {
        byte[] source;
        try
        {
            // Any read failure, such as a missing file or denied access, becomes an error toast
            // and leaves the current icon unchanged.
            source = System.IO.File.ReadAllBytes(filename);
        }
        catch (Exception e)
        {
            _owner.ShowToastError(e.Message);
            return;
        }

        if (!TryValidateIcon(source, out var error))
        {
            _owner.ShowToastError(error);
            return;
        }

        // Assigned through the property so Icon and HasIcon notifications fire.
        Icon = source;
    }

    /// <summary>
    /// Сохраняет иконку в SVG-файл на диске.
    /// </summary>
    public void SaveIconToFile()
    {
        if (!HasIcon)
        {
            return;
        }

        // The suggested file name comes from the type name, falling back to the id text.
        var fileName = StringUtil.SanitizeFileName(PlacardType.Name, PlacardType.Id.ToString());
        if (!_infr.TryGetSaveFileName("svg", "Svg|*.svg", fileName, out var filePath))
        {
            return;
        }

        try
        {
            System.IO.File.WriteAllBytes(filePath, PlacardType.Icon);
            _owner.ShowToast("Иконка сохранена в файл " + filePath);
        }
        catch (Exception e)
        {
            _owner.ShowToastError(e.Message);
        }
    }

    /// <summary>
    /// Проверяет, что байты являются валидным SVG с допустимыми размерами иконки.
    /// </summary>
    /// <param name="source">Байты изображения.</param>
    /// <param name="errorMessage">Сообщение об ошибке.</param>
    /// <returns>Признак валидности иконки.</returns>
    private static bool TryValidateIcon(byte[] source, out string errorMessage)
    {
        if (!TryGetIconSize(source, out var width, out var height))
        {
            errorMessage = "Файл не является SVG-изображением";

            return false;
        }

        // The limits apply to the picture bounds: 200×80 passes, 200.5×80 is rejected.
        if (width > MaxIconWidth || height > MaxIconHeight)
        {
            errorMessage =
                $"Иконка плаката {width:0.#}×{height:0.#} больше допустимой {MaxIconWidth:0}×{MaxIconHeight:0}";

            return false;
        }

        errorMessage = null;

        return true;
    }

    /// <summary>
    /// Получает размеры SVG-изображения.
    /// </summary>
    /// <param name="source">Байты изображения.</param>
    /// <param name="width">Ширина иконки.</param>
    /// <param name="height">Высота иконки.</param>
    /// <returns>Признак успешного получения размеров.</returns>
    private static bool TryGetIconSize(byte[] source, out float width, out float height)
    {
        // Outputs are zero on every failure path, so callers never read partial sizes.
        width = 0;
        height = 0;

        if (source == null || source.Length == 0)
        {
            return false;
        }

        try
        {
            using var svg = new SKSvg();

            using (var stream = new System.IO.MemoryStream(source))
            {
                svg.Load(stream);
            }

            if (svg.Picture == null)
            {
                return false;
            }

            width = svg.Picture.CullRect.Width;
            height = svg.Picture.CullRect.Height;

            // A document that parses but has empty or zero-sized bounds counts as not an SVG.
            return width > 0 && height > 0;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Сохраняет тип плаката.
    /// </summary>
    public async void DoOk()
    {
        if (string.IsNullOrWhiteSpace(PlacardType.Name))
        {
            _owner.ShowToastError("Укажите наименование типа плаката");

            return;
        }

        if (PlacardType.Id <= 0)
        {
            _owner.ShowToastError("Укажите положительный идентификатор типа плаката");

            return;
        }

        if (!HasIcon)
        {
            _owner.ShowToastError("Загрузите SVG-изображение плаката");

            return;
        }

        // The icon is checked again here, since it may have been set without going through
        // SetIconFromFile.
        if (!TryValidateIcon(PlacardType.Icon, out var iconError))
        {
            _owner.ShowToastError(iconError);

            return;
        }

        if (PlacardType.Priority < 0)
        {
            _owner.ShowToastError("Приоритет не может быть отрицательным");

            return;
        }

        // The database is asked only when the id is new or changed; an unchanged id already
        // belongs to this type.
        if (IsNew || IsIdChanged)
        {
            try
            {
                if (await _infr.DbService.IsPlacardTypeIdTaken(PlacardType.Id))
                {
                    _owner.ShowToastError($"Тип плаката с идентификатором {PlacardType.Id} уже существует");

                    return;
                }

                // An id that placards on the schematic still use cannot be changed, or those
                // placards would lose their type.
                if (IsIdChanged)
                {
                    var usageCount = await _infr.DbService.GetPlacardTypeUsageCount(_originalId);
                    if (usageCount > 0)
                    {
                        _owner.ShowToastError(
                            $"Невозможно изменить идентификатор. Сначала снимите установленные на схеме плакаты: {usageCount}");

                        return;
                    }
                }
            }
            catch (Exception e)
            {
                _owner.ShowToastError(e.Message);

                return;
            }
        }

        // Closing with true lets the caller persist PlacardType; this dialog writes nothing to the
        // database itself.
        TryClose(true);
    }

    /// <summary>
    /// Закрывает редактор без сохранения.
    /// </summary>
    public void DoCancel()
    {
        TryClose(false);
    }

    /// <summary>
    /// Возвращает параметры модального окна редактора типа плаката.
    /// </summary>
    /// <returns>Параметры модального окна.</returns>
    public override DialogOptions GetDialogOptions()
    {
        // Clicking outside does not close the dialog, so edits are not lost by accident.
        return new DialogOptions(DialogHeaderType.NormalHeader, false)
        {
            CloseWhenClickOutside = false
        };
    }
}
