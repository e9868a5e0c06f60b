/*
 * Shows the change history of one OperjRecord. Once the view loads, record-level and param-level
 * audit rows are fetched, merged and ordered by time. Each row becomes an OperjAuditEntry whose
 * text is compiled from the previous entry's text. Selecting an entry rebuilds MessagePieces,
 * diffing the before and after texts for record updates and otherwise showing one unchanged text.
 * Equipment and substation names are resolved from the data context's CimModel through the two
 * lookup methods passed to OperjAuditEntry.Create.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using AppBaseNs.DataServices;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Documents.Interfaces;
using Belbeno.Oik.Modules.Documents.Models;
using Newtonsoft.Json;

namespace Belbeno.Oik.Modules.Documents.Documents.Operj;

/// <summary>
/// Exported as NonShared, so every resolution gets its own instance bound to one record.
/// </summary>
[Export(typeof(IOperjRecordAudit))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class OperjRecordAuditViewModel : Document, IOperjRecordAudit
{
    private readonly IInfrastructure _infr;
    private readonly DbService _dbService;

    public OperjRecordAuditViewModel(IInfrastructure infr, DbService dbService, OperjRecord record)
    {
        _infr = infr;
        _dbService = dbService;
        Record = record;

        DisplayName = $"История изменений записи от {record.CreatedTime:dd.MM.yyyy HH:mm}";
    }

    public OperjRecord Record { get; }
    public IObservableCollection<OperjAuditEntry> Entries { get; } = new BindableCollection<OperjAuditEntry>();

    private string EquipmentNameById(Guid equipmentId)
    {
        var model = _infr.DataContext.CimModel;
        // Returns null when the model, the dictionary or the id is missing; "!= true" also covers
        // the null from the null-conditional chain.
        return model?.Equipment?.TryGetValue(equipmentId, out var x) != true
            ? null
            : x?.Name;
    }

    private string SubstationNameById(Guid substationId)
    {
        var model = _infr.DataContext.CimModel;
        return model?.Substations?.TryGetValue(substationId, out var x) != true
            ? null
            : x?.Name;
    }

    /// <summary>
    /// Loading starts only once the view exists, so history is fetched when the window is shown.
    /// </summary>
    protected override void OnViewLoaded(object view)
    {
        base.OnViewLoaded(view);
        Load();
    }

    /// <summary>
    /// Every failure, fetch or compile, ends in the catch and a toast, since nothing awaits this
    /// method.
    /// </summary>
    private async void Load()
    {
        try
        {
            var recordDtos = await _dbService.GetOperjAudit(OperjAuditEntity.Record, Record.Id);
            var paramDtos = await _dbService.GetOperjAudit(OperjAuditEntity.Param, Record.Id);
            // Both lists are merged before sorting, so where a row came from does not affect its
            // place.
            var dtos = recordDtos.Concat(paramDtos).ToList();

            Entries.Clear();
            StatusText = dtos.Count == 0 ? "Изменений пока нет" : string.Empty;
            NotifyOfPropertyChange(() => StatusText);

            // OrderBy is stable: rows with equal CreatedAt keep record rows ahead of param rows.
            var orderedDtos = dtos.OrderBy(d => d.CreatedAt).ToList();
            // Each Compile receives the text returned by the entry before it; the first gets null.
            string previousText = null;
            foreach (var dto in orderedDtos)
            {
                var entry = OperjAuditEntry.Create(dto, EquipmentNameById, SubstationNameById);
                previousText = entry.Compile(previousText);
                Entries.Add(entry);
            }

            if (Entries.Count > 0)
                SelectedEntry = Entries[^1];

        }
        catch (Exception exc)
        {
            ShowToastError("Ошибка загрузки истории: " + exc.Message);
        }
    }

    private OperjAuditEntry _selectedEntry;
    public OperjAuditEntry SelectedEntry
    {
        get => _selectedEntry;
        set
        {
            // Reselecting the same entry does not rebuild the message.
            if (ReferenceEquals(_selectedEntry, value))
                return;
            _selectedEntry = value;
            OnPropertyChanged(() => SelectedEntry);
            NotifyOfPropertyChange(() => SelectedEntry);
            BuildMessage(value);
        }
    }

    public System.Collections.ObjectModel.ObservableCollection<OperjAuditDiffPiece> MessagePieces { get; } = new();

    private void BuildMessage(OperjAuditEntry entry)
    {
        MessagePieces.Clear();
        if (entry is null)
            return;

        var beforeDto = ParseDto(entry.Dto.ChangeBefore);
        var afterDto = ParseDto(entry.Dto.ChangeAfter);
        var afterText = FinalTextOrNull(afterDto);
        var beforeText = FinalTextOrNull(beforeDto);

        // For record_update the after text is diffed against the before text, which becomes a
        // plain text when before is missing. If there is no after text, the before text is shown,
        // then the entry's own text. Otherwise nothing is shown, as this branch has no
        // Record.FinalText fallback.
        if ("record_update".Equals(entry.Dto.Action, StringComparison.Ordinal))
        {
            // Текст записи изменен: новый текст внутри вносимых правок.
            if (!string.IsNullOrEmpty(afterText))
            {
                AddTextPieces(afterText, beforeText);
                return;
            }
            if (beforeText != null)
            {
                AddTextPieces(beforeText, null);
                return;
            }
            if (!string.IsNullOrEmpty(entry.TextAtThisEntry))
            {
                AddTextPieces(entry.TextAtThisEntry, null);
                return;
            }
        }
        else
        {
            // Other actions prefer the entry's compiled text, then after, then before, and finally
            // the record's current FinalText.
            if (!string.IsNullOrEmpty(entry.TextAtThisEntry))
            {
                AddTextPieces(entry.TextAtThisEntry, null);
                return;
            }
            if (!string.IsNullOrEmpty(afterText))
            {
                AddTextPieces(afterText, null);
                return;
            }
            if (beforeText != null)
            {
                AddTextPieces(beforeText, null);
                return;
            }

            if (!string.IsNullOrEmpty(Record.FinalText))
                AddTextPieces(Record.FinalText, null);
        }
    }

    private void AddTextPieces(string text, string beforeText)
    {
        // A null beforeText gives one unchanged piece; otherwise OperjTextDiff.Build gets the
        // before text first and the new text second.
        var pieces = beforeText is null
            ? new List<OperjDiffPiece> { new() { Text = text, IsChanged = false } }
            : OperjTextDiff.Build(beforeText, text);
        foreach (var piece in pieces)
            MessagePieces.Add(new OperjAuditDiffPiece { Text = piece.Text, IsChanged = piece.IsChanged });
    }

    private static OperjRecordDto ParseDto(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return null;

        try
        {
            // Malformed JSON yields null through the catch, the same as blank input, so callers
            // only test for null.
            return JsonConvert.DeserializeObject<OperjRecordDto>(json);
        }
        catch
        {
            return null;
        }
    }

    private static string FinalTextOrNull(OperjRecordDto dto)
    {
        if (dto is null)
            return null;

        // Whitespace-only FinalText counts as missing, so "   " gives null and the next fallback
        // is used.
        if (!string.IsNullOrWhiteSpace(dto.FinalText))
            return dto.FinalText;

        return null;
    }

    private string _statusText = string.Empty;
    public string StatusText
    {
        get => _statusText;
        private set
        {
            if (string.Equals(_statusText, value, StringComparison.Ordinal))
                return;
            _statusText = value;
            OnPropertyChanged(() => StatusText);
        }
    }

    public void Close()
    {
        TryClose(true);
    }
}
