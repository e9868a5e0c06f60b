/*
 * View model for a document that lists the telemetry tags bound to a scheme object, split into
 * statuses and analogs, with context actions for each tag. Call SetOwner before the actions: it
 * sets the owner used for toasts, focusing and modal services, and it also points SchemeTmService
 * at that owner. SetInput then refills both lists with the bindings that fit the requested mode.
 * Most actions pass the tag's address or the tag itself on to IShell or SchemeTmService.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using Caliburn.Micro;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Modules.Scheme.Services;
using Belbeno.Oik.Modules.Scheme.CimSchemeModel;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Scheme.Documents.CimSchemeBindings;

/// <summary>
/// Because of the Shared creation policy MEF hands out a single instance, so each SetOwner or
/// SetInput call replaces the owner and the lists for every user of this document.
/// </summary>
[RegularDocument(FactoryId = 123, DocumentType = typeof(ICimSchemeBindingsDocument), FactoryName = "Вызывная информация объекта")]
[Export(typeof(ICimSchemeBindingsDocument))]
[PartCreationPolicy(CreationPolicy.Shared)]
public sealed class CimSchemeBindingsDocumentViewModel : Document, ICimSchemeBindingsDocument
{
    private readonly IShell _shell;
    private readonly SchemeTmService _schemeTmService;
    /// <summary>
    /// Stays null until SetOwner is called, and the toast, focus and overview actions dereference
    /// it.
    /// </summary>
    private ICimSchemeDocument _owner;
    private CimSchemeBindingsMode _mode;

    public override DialogOptions GetDialogOptions() => SchemeDialogOptions.Default;
    public IObservableCollection<TmStatus> Statuses { get; }
    public IObservableCollection<TmAnalog> Analogs { get; }

    /// <summary>
    /// The setter is private, so only SetInput changes the mode, and it raises a notification only
    /// when the value differs.
    /// </summary>
    public CimSchemeBindingsMode Mode
    {
        get => _mode;
        private set
        {
            if (_mode == value) return;
            _mode = value;
            NotifyOfPropertyChange();
        }
    }

    [ImportingConstructor]
    public CimSchemeBindingsDocumentViewModel(IShell shell, SchemeTmService schemeTmService)
    {
        _shell = shell;
        _schemeTmService = schemeTmService;
        Statuses = new BindableCollection<TmStatus>();
        Analogs = new BindableCollection<TmAnalog>();
        DisplayName = "Дополнительно";
    }

    /// <summary>
    /// Also gives the same owner to the injected SchemeTmService, and returns this so calls can be
    /// chained.
    /// </summary>
    public ICimSchemeBindingsDocument SetOwner(ICimSchemeDocument owner)
    {
        _owner = owner;
        _schemeTmService.SetOwner(owner);
        return this;
    }

    public ICimSchemeBindingsDocument SetInput(IEnumerable<CimBinding> bindings, CimSchemeBindingsMode mode)
    {
        Mode = mode;
        // The title comes from the mode's description, so it changes along with the filter.
        DisplayName = mode.GetDescription();

        // Both lists are cleared before the null check, so passing null empties the document
        // instead of keeping the previous tags.
        Statuses.Clear();
        Analogs.Clear();
        
        if (bindings == null)
            return this;
        
        // Matches are gathered in local lists and then added with one AddRange per collection, so
        // the bound lists are updated in two batches instead of once per tag.
        var statuses = new List<TmStatus>();
        var analogs = new List<TmAnalog>();
        foreach (var binding in bindings)
        {
            // A binding whose type doesn't fit the mode is skipped. A tag that is neither TmStatus
            // nor TmAnalog is dropped. For example, a fitting binding with a TmStatus tag ends up
            // in Statuses.
            if (!binding.BindingType.FitsTo(Mode)) continue;
            
            if (binding.TmTag is TmStatus status)
                statuses.Add(status);
            else if (binding.TmTag is TmAnalog analog)
                analogs.Add(analog);
        }
        
        Statuses.AddRange(statuses);
        Analogs.AddRange(analogs);

        return this;
    }

    public void CopyNameToClipboard(TmTag tmTag)
    {
        Clipboard.SetText(tmTag.Name);
        _owner.ShowToast($"Наименование \"{tmTag.Name}\" скопировано в буфер обмена");
    }

    public void CopyTmAddrToClipboard(TmTag tmTag)
    {
        // The clipboard gets a data object built by AppDataFormats, not plain text, while the
        // toast shows the address as a string.
        Clipboard.SetDataObject(AppDataFormats.CreateDataObject(tmTag.TmAddr));
        _owner.ShowToast($@"Адрес {tmTag.TmAddr} скопирован в буфер обмена");
    }

    public async void AddToQuickList(TmTag tmTag)
    {
        await _shell.AddToQuickTmTagList(tmTag.TmAddr);
    }

    public void OpenEventsArchive(TmTag tmTag)
    {
        _shell.OpenEventsArchiveInNewTab(tmTag.TmAddr);
    }

    public void OpenChart(TmTag tmTag)
    {
        _shell.OpenChartInNewTab(tmTag.TmAddr);
    }

    public async void OpenReport(TmTag tmTag)
    {
        await _shell.OpenReportInNewTab(tmTag.TmAddr);
    }

    public async void SwitchStatusManually(TmStatus tmStatus)
    {
        await _schemeTmService.SwitchStatusManually(tmStatus, null);
    }

    public async void OpenAlarms(TmAnalog tmAnalog)
    {
        await _schemeTmService.OpenAlarms(tmAnalog);
    }

    public async void UpdateAnalogTechParameters(TmAnalog tmAnalog)
    {
        await _schemeTmService.UpdateAnalogTechParameters(tmAnalog);
    }

    public async void SetAnalogManually(TmAnalog tmAnalog)
    {
        await _schemeTmService.SetAnalogManually(tmAnalog);
    }

    public async void OpenAnalog(TmAnalog tmAnalog)
    {
        await _schemeTmService.OpenAnalog(tmAnalog);
    }

    /// <summary>
    /// The document closes only when the owner managed to focus the address; otherwise it stays
    /// open.
    /// </summary>
    public void OpenScheme(TmTag tmTag)
    {
        var result = _owner.TryFocusOnTmAddr(tmTag.TmAddr);
        if (result)
            TryClose(true);
    }

    public async void TeleregulateByStepUp(TmTag tag)
    {
        // The `as` cast makes any tag that is not a TmAnalog reach the service as null; the three
        // methods below do the same.
        await _schemeTmService.TeleregulateByStepUp(tag as TmAnalog);
    }

    public async void TeleregulateByStepDown(TmTag tag)
    {
        await _schemeTmService.TeleregulateByStepDown(tag as TmAnalog);
    }

    public async void TeleregulateByCode(TmTag tag)
    {
        await _schemeTmService.TeleregulateByCode(tag as TmAnalog);
    }

    public async void TeleregulateByValue(TmTag tag)
    {
        await _schemeTmService.TeleregulateByValue(tag as TmAnalog);
    }

    public async void OpenDocumentInNewTab(BindingNameValue binding)
    {
        // The binding value must parse as a Guid. If it doesn't, an error toast is shown and no
        // document is opened. This method uses the owner's toast, while the two methods below use
        // this document's own ShowToastError.
        if (!Guid.TryParse(binding.Value, out var globalId))
        {
            _owner.ShowToastError("Некорректный идентификатор документа");
            return;
        }
        var opened = await _shell.OpenDocumentInNewTab(globalId);
        if (!opened)
            _owner.ShowToastError("Ошибка: документ не найден в базе");
    }

    public async void OpenDocumentInOverview(BindingNameValue binding)
    {
        if (!Guid.TryParse(binding.Value, out var globalId))
        {
            ShowToastError("Некорректный идентификатор документа");
            return;
        }
        // Passes the owner's modal service, so the overview opens within the owner's modal
        // context.
        var opened = await _shell.OpenDocumentInOverview(_owner.PrepareModalService(), globalId);
        if (!opened)
            ShowToastError("Ошибка: документ не найден в базе");
    }

    public async void OpenDocumentWithGlobalDocId(BindingNameValue binding)
    {
        if (!Guid.TryParse(binding.Value, out var globalId))
        {
            ShowToastError("Некорректный идентификатор документа");
            return;
        }
        var opened = await _shell.OpenDocumentWithGlobalDocId(globalId);
        if (!opened)
            ShowToastError("Ошибка: документ не найден в базе");
    }
}
