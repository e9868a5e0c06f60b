using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.Services;
using Belbeno.Oik.Tm.Interfaces;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeTm;

/// <summary>
/// Created anew for each request, so every scheme gets its own telemetry panel and services.
/// </summary>
[RegularDocumentAttribute(FactoryId = FactoryIds.SchemeTm, DocumentType = typeof(ISchemeTmDocument), FactoryName = "Телеметрия схемы")]
[Export(typeof(ISchemeTmDocument))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class SchemeTmDocumentViewModel : Document, ISchemeTmDocument
{
    private readonly SchemeTmService _schemeTmService;
    private readonly ITmAnalogService _tmAnalogService;
    private readonly IShell _shell;
    /// <summary>
    /// Null until SetOwner is called. The clipboard, alarm and focus actions dereference it without
    /// a check.
    /// </summary>
    private ISchemeSvgCimDocument? _owner = null;
    private string? _name = null;
    private bool _displayStatusesToggled = true;
    private bool _displayAnalogsToggled = false;
    private bool _displayAccumsToggled = false;

    /// <summary>
    /// Отображаемое наименование
    /// </summary>
    public string? Name
    {
        get => _name;
        private set
        {
            if (string.Equals(_name, value, StringComparison.Ordinal))
                return;
            _name = value;
            OnPropertyChanged();
        }
    }

    public IObservableCollection<TmStatus> Statuses { get; }

    public IObservableCollection<TmAnalog> Analogs { get; }

    public IObservableCollection<TmAccum> Accums { get; }

    public bool DisplayStatusesToggled
    {
        get => _displayStatusesToggled;
        set
        {
            if (_displayStatusesToggled == value)
                return;
            _displayStatusesToggled = value;
            OnPropertyChanged();
        }
    }

    public bool DisplayAnalogsToggled
    {
        get => _displayAnalogsToggled;
        set
        {
            if (_displayAnalogsToggled == value)
                return;
            _displayAnalogsToggled = value;
            OnPropertyChanged();
        }
    }

    public bool DisplayAccumsToggled
    {
        get => _displayAccumsToggled;
        set
        {
            if (_displayAccumsToggled == value)
                return;
            _displayAccumsToggled = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Read once from the user settings when the panel is built, so later changes to the setting do
    /// not show until it is recreated.
    /// </summary>
    public bool IsTmAddrVisible { get; }

    [ImportingConstructor]
    public SchemeTmDocumentViewModel(
        SchemeTmService schemeTmService,
        ITmAnalogService tmAnalogService,
        IShell shell,
        IInfrastructure infr)
    {
        _schemeTmService = schemeTmService;
        _tmAnalogService = tmAnalogService;
        _shell = shell;
        DisplayName = "Телеметрия схемы";
        Statuses = new BindableCollection<TmStatus>();
        Analogs = new BindableCollection<TmAnalog>();
        Accums = new BindableCollection<TmAccum>();

        // Only this one value is read from the infrastructure; nothing from it is kept.
        IsTmAddrVisible = infr.DataContext.GetUserSettings().IsTablesTmAddrVisible;
    }

    /// <summary>
    /// Устанавливает родительскую схему
    /// </summary>
    /// <param name="owner">Родительская схема</param>
    public void SetOwner(ISchemeSvgCimDocument owner)
    {
        // The owner is passed on to both services so their dialogs and refreshes act on the same
        // scheme. It must be called before any action below.
        _owner = owner;
        _schemeTmService.SetOwner(_owner);
        // This cast throws if the owner is not a Document.
        _tmAnalogService.SetOwner((Document)_owner);
    }

    /// <summary>
    /// Устанавливает исходные данные
    /// </summary>
    /// <param name="statuses">Список телесигналов</param>
    /// <param name="analogs">Список телеизмерений</param>
    /// <param name="accums">Список накопленных измерений</param>
    /// <param name="name">Отображаемое наименование</param>
    public void SetInput(List<TmStatus> statuses, List<TmAnalog> analogs, List<TmAccum> accums, string name)
    {
        // Each list is replaced completely and sorted by TmAddr, so rows appear in address order
        // whatever order the caller used.
        Name = name;
        Statuses.Clear();
        Statuses.AddRange(statuses.OrderBy(x => x.TmAddr));
        Analogs.Clear();
        Analogs.AddRange(analogs.OrderBy(x => x.TmAddr));
        Accums.Clear();
        Accums.AddRange(accums.OrderBy(x => x.TmAddr));

        // This runs after all three lists are filled, because the choice depends on every count.
        ToggleToNonEmptyTags();
    }

    /// <summary>
    /// Переключает отображаемую вкладку на первую вкладку, в которой не пусто
    /// </summary>
    private void ToggleToNonEmptyTags()
    {
        if (DisplayStatusesToggled && Statuses.Count == 0)
        {
            if (Analogs.Count > 0)
                DisplayAnalogsToggled = true;
            else if (Accums.Count > 0)
                DisplayAccumsToggled = true;
        }
        else if (DisplayAnalogsToggled && Analogs.Count == 0)
        {
            if (Statuses.Count > 0)
                DisplayStatusesToggled = true;
            else if (Accums.Count > 0)
                DisplayAccumsToggled = true;
        }
        else if (DisplayAccumsToggled && Accums.Count == 0)
        {
            if (Statuses.Count > 0)
                DisplayStatusesToggled = true;
            else if (Analogs.Count > 0)
                DisplayAnalogsToggled = true;
        }
    }

    /// <summary>
    /// Копирует наменование в буфер обмена
    /// </summary>
    /// <param name="tmTag">ТС/ТИ</param>
    public void CopyNameToClipboard(TmTag tmTag)
    {
        System.Windows.Clipboard.SetText(tmTag.Name);
        _owner!.ShowToast($"Наименование \"{tmTag.Name}\" скопировано в буфер обмена");
    }

    /// <summary>
    /// Копирует адрес в буфер обмена
    /// </summary>
    /// <param name="tmTag">ТС/ТИ</param>
    public void CopyTmAddrToClipboard(TmTag tmTag)
    {
        // The address is put on the clipboard in the application's own data format, not as plain
        // text.
        System.Windows.Clipboard.SetDataObject(AppDataFormats.CreateDataObject(tmTag.TmAddr));
        _owner!.ShowToast($"Адрес {tmTag.TmAddr} скопирован в буфер обмена");
    }

    /// <summary>
    /// Добавляет адрес в список отслеживания в верхней панели
    /// </summary>
    /// <param name="tmTag">ТС/ТИ</param>
    public async void AddToQuickList(TmTag tmTag)
    {
        await _shell.AddToQuickTmTagList(tmTag.TmAddr);
    }

    /// <summary>
    /// Открыает архив событий по адресу
    /// </summary>
    /// <param name="tmTag">ТС/ТИ</param>
    public void OpenEventsArchive(TmTag tmTag)
    {
        _shell.OpenEventsArchiveInNewTab(tmTag.TmAddr);
    }

    /// <summary>
    /// Открыает графики по адресу
    /// </summary>
    /// <param name="tmTag">ТС/ТИ</param>
    public void OpenChart(TmTag tmTag)
    {
        _shell.OpenChartInNewTab(tmTag.TmAddr);
    }

    /// <summary>
    /// Открыает отчет по адресу
    /// </summary>
    /// <param name="tmTag">ТС/ТИ</param>
    public async void OpenReport(TmTag tmTag)
    {
        await _shell.OpenReportInNewTab(tmTag.TmAddr);
    }

    /// <summary>
    /// Переключает состояние ТС в ручной ввод
    /// </summary>
    /// <param name="tmStatus">ТС</param>
    public async void SwitchStatusManually(TmStatus tmStatus)
    {
        // No second argument is passed, so the service gets null for it.
        await _schemeTmService.SwitchStatusManually(tmStatus, null);
    }

    /// <summary>
    /// Открывает окно с уставками ТИ
    /// </summary>
    /// <param name="tmAnalog">ТИ</param>
    public async void OpenAlarms(TmAnalog tmAnalog)
    {
        // The callback refreshes the scheme's telemetry after the alarm window changes the
        // setpoints.
        await _tmAnalogService.OpenAlarms(tmAnalog, () => _owner!.UpdateTelemetryInfo());
    }

    /// <summary>
    /// Обновляет технологические параметры ТИ
    /// </summary>
    /// <param name="tmAnalog">ТИ</param>
    public async void UpdateAnalogTechParameters(TmAnalog tmAnalog)
    {
        // The same refresh callback is used after the tech parameters are edited.
        await _tmAnalogService.UpdateAnalogTechParameters(tmAnalog, () => _owner!.UpdateTelemetryInfo());
    }

    /// <summary>
    /// Устанавливает ТИ вручную
    /// </summary>
    /// <param name="tmAnalog">ТИ</param>
    public async void SetAnalogManually(TmAnalog tmAnalog)
    {
        await _schemeTmService.SetAnalogManually(tmAnalog);
    }


    /// <summary>
    /// Ступенчатая телерегулировка вверх
    /// </summary>
    /// <param name="tag">ТИ</param>
    public async void TeleregulateByStepUp(TmTag tag)
    {
        await _schemeTmService.TeleregulateByStepUp(tag as TmAnalog);
    }


    /// <summary>
    /// Ступенчатая телерегулировка вниз
    /// </summary>
    /// <param name="tag">ТИ</param>
    public async void TeleregulateByStepDown(TmTag tag)
    {
        await _schemeTmService.TeleregulateByStepDown(tag as TmAnalog);
    }

    /// <summary>
    /// Телерегулировка по коду
    /// </summary>
    /// <param name="tag">ТИ</param>
    public async void TeleregulateByCode(TmTag tag)
    {
        await _schemeTmService.TeleregulateByCode(tag as TmAnalog);
    }

    /// <summary>
    /// Телерегулировка по значению
    /// </summary>
    /// <param name="tag">ТИ</param>
    public async void TeleregulateByValue(TmTag tag)
    {
        await _schemeTmService.TeleregulateByValue(tag as TmAnalog);
    }

    /// <summary>
    /// Открывает ТИ
    /// </summary>
    /// <param name="tmAnalog">ТИ</param>
    public async void OpenAnalog(TmAnalog tmAnalog)
    {
        await _schemeTmService.OpenAnalog(tmAnalog);
    }

    /// <summary>
    /// Открывает накопленное измерение
    /// </summary>
    /// <param name="tmAccum">Накопленное измерение</param>
    public async void OpenAccum(TmAccum tmAccum)
    {
        await _schemeTmService.OpenAccum(tmAccum);
    }

    /// <summary>
    /// Фокусирует схему на оборудовании по адресу
    /// </summary>
    /// <param name="tmTag">ТС/ТИ</param>
    public void OpenScheme(TmTag tmTag)
    {
        // A toast is shown when the address has no element on the scheme.
        if (!_owner!.TryFocusOnTmAddr(tmTag.TmAddr))
        {
            ShowToast("Адрес не найден на схеме");
        }
    }
}
