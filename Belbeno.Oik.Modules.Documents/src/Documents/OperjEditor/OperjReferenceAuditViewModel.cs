/*
 * Shows one newest-first history of template and parameter changes, with a preview of the version
 * each change produced. When the view loads, both audit logs are read and each record becomes an
 * OperjReferenceAuditEntry row, then the newest row is selected. Selecting a row parses its before
 * and after JSON snapshots and shows the after side as text, or the before side when there is no
 * after side. That text is then diffed against the before side into MessageLines. Parameters read
 * during loading are kept in a field, and the template preview uses them to replace parameter
 * codes with their descriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using AppBaseNs.DataServices;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.Documents.Documents.Operj;
using Belbeno.Oik.Modules.Documents.Models;
using Belbeno.Oik.Modules.Documents.Util;
using Belbeno.Oik.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Belbeno.Oik.Modules.Documents.Documents.OperjEditor
{
    /// <summary>
    /// Журнал и предпросмотр версии после изменения шаблона или параметра.
    /// </summary>
    public class OperjReferenceAuditViewModel : Document
    {
        private readonly DbService _dbService;
        /// <summary>
        /// Used to replace codes with descriptions in template text. It starts empty and is filled
        /// only when the log holds template records, because only the template preview reads it.
        /// </summary>
        private List<OperjParameter> _parameters = new();
        private OperjReferenceAuditEntry? _selectedEntry;
        private string _versionLabel = "Версия";

        public OperjReferenceAuditViewModel(DbService dbService)
        {
            _dbService = dbService;
            DisplayName = "История изменений шаблонов и параметров";
        }

        /// <summary>
        /// One row per audit record, kept in the newest-first order set in Load.
        /// </summary>
        public IObservableCollection<OperjReferenceAuditEntry> Entries { get; } =
            new BindableCollection<OperjReferenceAuditEntry>();

        /// <summary>
        /// Diff lines of the previewed version, replaced by FillLines on each selection change.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<OperjAuditDiffLine> MessageLines { get; } = new();

        public string VersionLabel
        {
            get => _versionLabel;
            private set
            {
                // The ordinal comparison lets the setter skip the change notification when the
                // text is unchanged; VersionText and StatusText below follow the same rule.
                if (string.Equals(_versionLabel, value, StringComparison.Ordinal))
                    return;

                _versionLabel = value;
                OnPropertyChanged(nameof(VersionLabel));
            }
        }

        private string _versionText = string.Empty;
        private string _statusText = string.Empty;

        public string VersionText
        {
            get => _versionText;
            private set
            {
                if (string.Equals(_versionText, value, StringComparison.Ordinal))
                    return;

                _versionText = value;
                OnPropertyChanged(nameof(VersionText));
            }
        }

        public string StatusText
        {
            get => _statusText;
            private set
            {
                if (string.Equals(_statusText, value, StringComparison.Ordinal))
                    return;

                _statusText = value;
                OnPropertyChanged(nameof(StatusText));
            }
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            // Reading runs every time the view is loaded, so showing the view again refreshes the
            // list.
            Load();
        }

        /// <summary>
        /// Every failure has to be caught inside this method, because an async void method returns
        /// no task that could carry an exception to a caller. Errors from the queries or the
        /// parameter read become an error toast.
        /// </summary>
        private async void Load()
        {
            try
            {
                // Шаблоны и параметры журналируются отдельными вызовами БД.
                // Читаем оба журнала и объединяем по времени.
                var templateDtos = await _dbService.GetOperjAudit(OperjAuditEntity.Template);
                var parameterDtos = await _dbService.GetOperjAudit(OperjAuditEntity.Parameter);
                // Sorting by descending CreatedAt puts the most recent change of either kind at
                // index 0. The sort uses the raw timestamp, not the formatted CreatedAt string of
                // the row.
                var dtos = templateDtos.Concat(parameterDtos)
                    .OrderByDescending(d => d.CreatedAt)
                    .ToList();

                // Rows are cleared only after both audit queries have succeeded, so a failure in
                // either query leaves the previous rows in place.
                Entries.Clear();
                StatusText = dtos.Count == 0 ? "Изменений пока нет" : string.Empty;
                NotifyOfPropertyChange(() => StatusText);

                // Parameters are needed only to render template text, so a log that holds only
                // parameter records skips this query.
                if (templateDtos.Count > 0)
                {
                    var parameters = await _dbService.GetOperjParameters();
                    _parameters = parameters.Select(p => p.MapToEntity()).ToList();
                }

                foreach (var dto in dtos)
                {
                    Entries.Add(OperjReferenceAuditEntry.Create(dto));
                }

                // Setting the newest row goes through the SelectedEntry setter, which calls
                // BuildVersion, so the preview is filled without any user action.
                if (Entries.Count > 0)
                    SelectedEntry = Entries[0];
            }
            catch (Exception ex)
            {
                ShowToastError("Ошибка загрузки истории: " + ex.Message);
            }
        }

        public OperjReferenceAuditEntry? SelectedEntry
        {
            get => _selectedEntry;
            set
            {
                // This is a reference comparison, so assigning the row that is already selected
                // does not rebuild the preview.
                if (_selectedEntry == value)
                    return;

                _selectedEntry = value;
                OnPropertyChanged(nameof(SelectedEntry));
                NotifyOfPropertyChange(() => SelectedEntry);
                BuildVersion(value);
            }
        }

        /// <summary>
        /// Fills VersionLabel, VersionText and MessageLines for the chosen row. Template and
        /// parameter rows differ only in how a snapshot is parsed and turned into text; both then
        /// go through BuildPieces and FillLines.
        /// </summary>
        private void BuildVersion(OperjReferenceAuditEntry? entry)
        {
            MessageLines.Clear();

            // With no row selected, the text and the lines are emptied, while VersionLabel keeps
            // its last value.
            if (entry == null)
            {
                VersionText = string.Empty;
                NotifyOfPropertyChange(() => VersionText);
                return;
            }

            if (entry.IsTemplate)
            {
                var before = ParseTemplate(entry.Dto.ChangeBefore);
                var after = ParseTemplate(entry.Dto.ChangeAfter);
                // A missing or unreadable after snapshot falls back to the before snapshot, so a
                // record that holds only the earlier state still shows that text.
                var shown = after ?? before;

                VersionLabel = "Текст шаблона";
                // Blank template text gives an empty preview instead of running the code
                // replacement.
                VersionText = shown == null || string.IsNullOrWhiteSpace(shown.TemplateText)
                    ? string.Empty
                    : OperjTemplateParser.ReplaceCodesWithDescriptions(shown.TemplateText, _parameters);

                // Both sides pass through TemplateTextOrNull, so the diff compares text with codes
                // already replaced by descriptions, in the same form as VersionText.
                FillLines(BuildPieces(TemplateTextOrNull(before), TemplateTextOrNull(after), VersionText));
            }
            else
            {
                var before = ParseParameter(entry.Dto.ChangeBefore);
                var after = ParseParameter(entry.Dto.ChangeAfter);
                var shown = after ?? before;

                VersionLabel = "Параметр";
                VersionText = shown == null ? string.Empty : FormatParameter(shown);

                // Both sides use the same FormatParameter layout, so the diff compares matching
                // labelled lines and only a field whose value changed shows up as changed text.
                FillLines(BuildPieces(
                    before == null ? null : FormatParameter(before),
                    after == null ? null : FormatParameter(after),
                    VersionText));
            }

            NotifyOfPropertyChange(() => VersionLabel);
            NotifyOfPropertyChange(() => VersionText);
        }

        /// <summary>
        /// Null means there is no text on this side, which lets BuildPieces tell a missing side
        /// from present text. Blank text counts as missing.
        /// </summary>
        private string? TemplateTextOrNull(OperjTemplateDto? dto)
        {
            if (dto == null || string.IsNullOrWhiteSpace(dto.TemplateText))
                return null;

            return OperjTemplateParser.ReplaceCodesWithDescriptions(dto.TemplateText, _parameters);
        }

        /// <summary>
        /// The text to show is the after text, else the before text, else the fallback. A diff is
        /// built only when a non-empty before text exists and differs from that text. For example,
        /// before "A" and after "B" give OperjTextDiff pieces. A record with only an after side, or
        /// only a before side (which then equals the text shown), becomes one unchanged piece
        /// holding the whole text.
        /// </summary>
        private List<OperjDiffPiece> BuildPieces(string? beforeText, string? afterText, string fallbackText)
        {
            var text = afterText ?? beforeText ?? fallbackText;
            // When there is nothing to show, the empty list leaves MessageLines empty.
            if (string.IsNullOrEmpty(text))
                return new List<OperjDiffPiece>();

            if (!string.IsNullOrEmpty(beforeText) && !string.Equals(beforeText, text, StringComparison.Ordinal))
                return OperjTextDiff.Build(beforeText, text).ToList();

            return new List<OperjDiffPiece>
            {
                new()
                {
                    Text = text,
                    IsChanged = false
                }
            };
        }

        private void FillLines(List<OperjDiffPiece> pieces)
        {
            // The collection is cleared again here, so FillLines replaces its content whatever the
            // caller did before.
            MessageLines.Clear();
            foreach (var line in OperjAuditDiffLines.Build(pieces))
                MessageLines.Add(line);
        }

        /// <summary>
        /// Blank or malformed JSON gives null, and BuildVersion treats that as a missing side
        /// rather than an error. ParseParameter below follows the same rule.
        /// </summary>
        private static OperjTemplateDto? ParseTemplate(string? json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return null;

            try
            {
                return JsonConvert.DeserializeObject<OperjTemplateDto>(json);
            }
            catch
            {
                return null;
            }
        }

        private static OperjParameterDto? ParseParameter(string? json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return null;

            try
            {
                return JsonConvert.DeserializeObject<OperjParameterDto>(json);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Builds a fixed card joined with "\n". For Code "T1", a blank description and IsActive
        /// false, it reads "Код: T1", "Описание: —", then the type's description and "Активен:
        /// нет". A default line is added only when FormatDefaultValue returns text.
        /// </summary>
        private static string FormatParameter(OperjParameterDto dto)
        {
            var lines = new List<string>
            {
                "Код: " + dto.Code,
                "Описание: " + (string.IsNullOrWhiteSpace(dto.Description) ? "—" : dto.Description),
                "Тип: " + dto.DataType.GetDescription(),
                "Активен: " + (dto.IsActive ? "да" : "нет")
            };

            var defaultValue = FormatDefaultValue(dto.DefaultValue);
            if (defaultValue != null)
                lines.Add("По умолчанию: " + defaultValue);

            return string.Join("\n", lines);
        }

        /// <summary>
        /// Reads the "val" property of a JSON object: {"val":5} gives "5", and a nested array or
        /// object gives its JSON text. Blank input, the literal null, a missing "val", a JSON null
        /// value or any parse exception give null, and the default line is then left out.
        /// </summary>
        private static string? FormatDefaultValue(string? defaultValueJson)
        {
            if (string.IsNullOrWhiteSpace(defaultValueJson) || defaultValueJson == "null")
                return null;

            try
            {
                var obj = JsonConvert.DeserializeObject<JObject>(defaultValueJson);
                if (obj != null && obj.TryGetValue("val", out var val))
                    return val is JValue jv ? jv.Value?.ToString() : val.ToString();

                return null;
            }
            catch
            {
                return null;
            }
        }

        public void Close()
        {
            // The history makes no changes, so closing always reports a true result.
            TryClose(true);
        }
    }

    /// <summary>
    /// Display row for one audit record. It turns the raw DTO into texts ready for binding and
    /// keeps the DTO itself, so BuildVersion can parse its snapshots later.
    /// </summary>
    public class OperjReferenceAuditEntry
    {
        /// <summary>
        /// Maps known action codes to captions; Create shows any other code unchanged.
        /// </summary>
        private static readonly Dictionary<string, string> ActionTitles = new()
        {
            ["template_create"] = "Шаблон создан",
            ["template_update"] = "Шаблон изменён",
            ["template_delete"] = "Шаблон удалён",
            ["parameter_create"] = "Параметр создан",
            ["parameter_update"] = "Параметр изменён",
            ["parameter_delete"] = "Параметр удалён"
        };

        public bool IsTemplate { get; private set; }

        public string ActionTitle { get; private set; } = null!;

        public string ObjectText { get; private set; } = null!;

        public string Operator { get; private set; } = null!;

        public string CreatedAt { get; private set; } = null!;

        /// <summary>
        /// Null rather than blank when the record has no comment.
        /// </summary>
        public string? DetailsText { get; private set; }

        public OperjAuditDto Dto { get; private set; } = null!;

        public static OperjReferenceAuditEntry Create(OperjAuditDto dto)
        {
            // Only the exact, case-sensitive value "template" marks a template record; every other
            // entity type is treated as a parameter.
            var isTemplate = string.Equals(
                dto.EntityType,
                "template",
                StringComparison.Ordinal);

            return new OperjReferenceAuditEntry
            {
                IsTemplate = isTemplate,
                ActionTitle = ActionTitles.TryGetValue(dto.Action, out var title) ? title : dto.Action,
                ObjectText = isTemplate ? FormatTemplateObject(dto) : FormatParameterObject(dto),
                Operator = dto.Operator,
                CreatedAt = dto.CreatedAt.ToString("dd.MM.yyyy HH:mm:ss"),
                DetailsText = string.IsNullOrWhiteSpace(dto.Comment) ? null : dto.Comment,
                Dto = dto
            };
        }

        private static string FormatTemplateObject(OperjAuditDto dto)
        {
            var name = TryGetTemplateName(dto);
            if (!string.IsNullOrWhiteSpace(name))
                return "Шаблон «" + name + "»";

            return "—";
        }

        private static string FormatParameterObject(OperjAuditDto dto)
        {
            var code = TryGetParameterCode(dto);
            if (!string.IsNullOrWhiteSpace(code))
                return "Параметр {" + code + "}";

            return "—";
        }

        /// <summary>
        /// Tries the after snapshot first and then the before snapshot, so an update is labelled
        /// with the name after the change. A record with only one side still gets a name. A JSON
        /// "null" snapshot deserializes to null, and the NullReferenceException on t.Name is caught
        /// and skipped like any parse failure.
        /// </summary>
        private static string? TryGetTemplateName(OperjAuditDto dto)
        {
            foreach (var json in new[] { dto.ChangeAfter, dto.ChangeBefore })
            {
                if (string.IsNullOrWhiteSpace(json))
                    continue;

                try
                {
                    var t = JsonConvert.DeserializeObject<OperjTemplateDto>(json);
                    if (!string.IsNullOrWhiteSpace(t.Name))
                        return t.Name;
                }
                catch
                {
                    // ignored
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the same after-then-before search as TryGetTemplateName and returns the first
        /// non-blank parameter code.
        /// </summary>
        private static string? TryGetParameterCode(OperjAuditDto dto)
        {
            foreach (var json in new[] { dto.ChangeAfter, dto.ChangeBefore })
            {
                if (string.IsNullOrWhiteSpace(json))
                    continue;

                try
                {
                    var p = JsonConvert.DeserializeObject<OperjParameterDto>(json);
                    if (!string.IsNullOrWhiteSpace(p.Code))
                        return p.Code;
                }
                catch
                {
                    // ignored
                }
            }

            return null;
        }
    }
}
