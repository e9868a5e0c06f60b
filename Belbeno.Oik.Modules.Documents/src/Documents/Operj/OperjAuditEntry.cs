using System;
using System.Collections.Generic;
using System.Linq;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using Caliburn.Micro;
using Newtonsoft.Json;

namespace Belbeno.Oik.Modules.Documents.Documents.Operj
{
	/// <summary>
	/// Элемент таблицы истории изменений записи.
	/// </summary>
	public class OperjAuditEntry : PropertyChangedBase
	{
		private string actionTitle;
		private string humanOperator;
		private string createdAt;
		private string changesText;
		private OperjAuditDto dto;
		private string textAtThisEntry;

		/// <summary>
		/// Maps stored action codes to display titles; an unknown code falls back to the raw code
		/// in Create, and BuildChanges returns null for it.
		/// </summary>
		private static readonly Dictionary<string, string> ActionTitles = new()
		{
			["record_create"] = "Запись создана",
			["record_update"] = "Запись изменена",
			["record_commit"] = "Запись зафиксирована",
			["record_supersede"] = "Запись заменена новой",
			["record_delete"] = "Запись удалена",
			["comment_add"] = "Комментарий добавлен",
		};

		public string ActionTitle
		{
			get => actionTitle;
			private set
			{
				if (string.Equals(actionTitle, value, StringComparison.Ordinal))
				{
					return;
				}

				actionTitle = value;
				NotifyOfPropertyChange(() => ActionTitle);
			}
		}

		public string Operator
		{
			get => humanOperator;
			private set
			{
				if (string.Equals(humanOperator, value, StringComparison.Ordinal))
				{
					return;
				}

				humanOperator = value;
				NotifyOfPropertyChange(() => Operator);
			}
		}

		public string CreatedAt
		{
			get => createdAt;
			private set
			{
				if (string.Equals(createdAt, value, StringComparison.Ordinal))
				{
					return;
				}

				createdAt = value;
				NotifyOfPropertyChange(() => CreatedAt);
			}
		}

		/// <summary>Краткое описание отличий между бывшим и новым состоянием записи.</summary>
		public string ChangesText
		{
			get => changesText;
			private set
			{
				if (string.Equals(changesText, value, StringComparison.Ordinal))
				{
					return;
				}

				changesText = value;
				NotifyOfPropertyChange(() => ChangesText);
			}
		}

		public OperjAuditDto Dto
		{
			get => dto;
			private set
			{
				if (Equals(dto, value))
				{
					return;
				}

				dto = value;
				NotifyOfPropertyChange(() => Dto);
			}
		}

		/// <summary>
		/// Собирает отображаемый элемент из записи <see cref="OperjAuditDto"/>.
		/// Необязательные обработчики <paramref name="equipmentName"/> и <paramref name="substationName"/>
		/// уточняют представление идентификаторов; если их не передать, остаётся GUID.
		/// </summary>
		public static OperjAuditEntry Create(OperjAuditDto dto,
			Func<Guid, string> equipmentName = null, Func<Guid, string> substationName = null)
		{
			// Dto is assigned before ChangesText, but BuildChanges reads the dto argument
			// directly, so the order does not matter here.
			return new OperjAuditEntry
			{
				ActionTitle = ActionTitles.TryGetValue(dto.Action, out var title) ? title : dto.Action,
				Operator = dto.Operator,
				CreatedAt = dto.CreatedAt.ToString("dd.MM.yyyy HH:mm:ss"),
				Dto = dto,
				ChangesText = BuildChanges(dto, equipmentName, substationName),
			};
		}

		/// <summary>
		/// «Человеческое» описание того, что изменилось в строке истории.
		/// Для изменения записи сравнивает before/after и сводит
		/// к списку различающихся полей. Если не хватает одного из снимков, возвращается
		/// осмысленный фолбэк; пусто для неизвестных действий.
		/// </summary>
		public static string BuildChanges(OperjAuditDto dto,
			Func<Guid, string> equipmentName = null, Func<Guid, string> substationName = null)
		{
			// Both snapshots are parsed up front; blank or malformed JSON gives null rather than
			// an exception, which the record_update guards below rely on.
			var before = ParseDto(dto.ChangeBefore);
			var after = ParseDto(dto.ChangeAfter);

			switch (dto.Action)
			{
				case "record_create":
					// Сами характеристики записи — это «что добавлено», отдельно сводку
					// изменений не считаем.
					return null;

				case "record_commit":
				case "record_supersede":
				case "record_delete":
					// Комментарий к команде (note) — основное, что важно здесь прочитать.
					return FormatNote(dto.Comment);

				case "comment_add":
					return FormatCommentBody(dto.Comment);

				// The when-guards are checked top to bottom, so the both-null case must stay
				// first, or the single-null cases would catch it.
				case "record_update" when before == null && after == null:
					return null;

				case "record_update" when before == null:
					return "Запись изменена (доступен только новый состав)";

				case "record_update" when after == null:
					return "Запись изменена (доступен только прежний состав)";

				// Only here are both snapshots known to be non-null, which makes the field
				// comparisons below safe to dereference.
				case "record_update":
					break;

				default:
					return null;
			}

			var lines = new List<string>();

			if (before.EquipmentId != after.EquipmentId)
			{
				// A missing id on one side reads as "не было" before and "снято" after, so adding
				// and removing equipment read differently.
				string beforeEquip = before.EquipmentId.HasValue ? FormatEquipment(before, equipmentName) : "не было";
				string afterEquip = after.EquipmentId.HasValue ? FormatEquipment(after, equipmentName) : "снято";
				lines.Add($"Оборудование: {beforeEquip} → {afterEquip}");
			}

			if (before.SubstationId != after.SubstationId)
			{
				string beforeSub = before.SubstationId.HasValue ? FormatSubstation(before, substationName) : "не было";
				string afterSub = after.SubstationId.HasValue ? FormatSubstation(after, substationName) : "снято";
				lines.Add($"Подстанция: {beforeSub} → {afterSub}");
			}

			var beforeParams = ParseParams(before.ParametersValues);
			var afterParams = ParseParams(after.ParametersValues);

			// Keys are sorted case-insensitively so the output order is stable, e.g. "a", "B", "c"
			// rather than "B", "a", "c".
			var keysAll = beforeParams.Keys.Union(afterParams.Keys).Distinct().OrderBy(k => k, StringComparer.OrdinalIgnoreCase);
			foreach (var key in keysAll)
			{
				beforeParams.TryGetValue(key, out string bVal);
				afterParams.TryGetValue(key, out string aVal);

				// Equal values, including both missing, are skipped; a key present on both sides
				// with a null value also counts as unchanged.
				if (string.Equals(bVal, aVal, StringComparison.Ordinal))
					continue;

				// Removal is checked before addition, so a key present on one side only is
				// reported exactly once.
				bool removed = !afterParams.ContainsKey(key);
				bool added = !beforeParams.ContainsKey(key);
				string part = removed ? $"Параметр «{key}» удалён" : added ? $"Параметр «{key}»: {FormatParamValue(aVal)}" :
							  $"Параметр «{key}»: {FormatParamValue(bVal)} → {FormatParamValue(aVal)}";
				lines.Add(part);
			}

			// Entries go one per line; when both snapshots parse but nothing differs, an explicit
			// note replaces an empty cell.
			return lines.Count == 0 ? "Заметных изменений нет" : string.Join("\n", lines);
		}

		/// <summary>
		/// Текст документа «как был на этот момент» – производный от снимков
		/// change_after/change_before этой записи истории. Заполняется методом <see cref="Compile"/>.
		/// </summary>
		public string TextAtThisEntry
		{
			get => textAtThisEntry;
			private set
			{
				if (string.Equals(textAtThisEntry, value, StringComparison.Ordinal))
				{
					return;
				}

				textAtThisEntry = value;
				NotifyOfPropertyChange(() => TextAtThisEntry);
			}
		}

		/// <summary>
		/// Обновляет <see cref="TextAtThisEntry"/> на основе переданного текста «текущей
		/// (ниже) записи истории» и собственного снимка элемента. Возвращает новое значение,
		/// чтобы вызывающий мог продолжить цепочку.
		/// </summary>
		public string Compile(string running) {
			// The after-snapshot is preferred over before, and an entry with no usable final text
			// carries on the running text from the entry below.
			string after = FinalTextOrNull(ParseDto(Dto.ChangeAfter));
			string before = FinalTextOrNull(ParseDto(Dto.ChangeBefore));
			TextAtThisEntry = after ?? before ?? running;
			return TextAtThisEntry;
		}

		private static string FinalTextOrNull(OperjRecordDto dto) =>
			dto == null ? null :
			!string.IsNullOrWhiteSpace(dto.FinalText) ? dto.FinalText :
			null;

		private static OperjRecordDto ParseDto(string json)
		{
			if (string.IsNullOrWhiteSpace(json))
				return null;
			try
			{
				// Any deserialisation error is swallowed so that one bad history row does not
				// break the whole table.
				return JsonConvert.DeserializeObject<OperjRecordDto>(json);
			}
			catch
			{
				return null;
			}
		}

		private static Dictionary<string, string> ParseParams(string json)
		{
			if (string.IsNullOrWhiteSpace(json))
				return new Dictionary<string, string>();
			try
			{
				var raw = JsonConvert.DeserializeObject<Dictionary<string, object>>(json)
						   ?? new Dictionary<string, object>();
				// значения параметров в json доступны как object (JToken) – конвертируем
				// в строку явно, чтобы не тащить JSON-маркировку в формулировку
				// «параметр: значение».
				var result = new Dictionary<string, string>();
				foreach (var kv in raw)
				{
					// This service key holds an equipment list, not a user parameter, so it is
					// never shown as a change.
					if (kv.Key == "__equipment_ids")
						continue;
					// Nested objects and arrays are left out because their ToString output is
					// multi-line JSON unfit for a one-line summary.
					if (kv.Value is Newtonsoft.Json.Linq.JObject ||
						kv.Value is Newtonsoft.Json.Linq.JArray)
						continue;
					// A JSON null becomes a null string, which FormatParamValue later shows as
					// empty.
					result[kv.Key] = kv.Value as string ?? kv.Value?.ToString();
				}
				return result;
			}
			catch
			{
				return new Dictionary<string, string>();
			}
		}

		private static string FormatEquipment(OperjRecordDto dto, Func<Guid, string> equipmentName)
		{
			if (dto == null || !dto.EquipmentId.HasValue)
				return "-";
			string name = equipmentName?.Invoke(dto.EquipmentId.Value);
			// When the name resolver is absent or returns blank, the GUID is shown instead, so the
			// cell is never empty.
			return string.IsNullOrWhiteSpace(name) ? dto.EquipmentId.Value.ToString() : name;
		}

		private static string FormatSubstation(OperjRecordDto dto, Func<Guid, string> substationName)
		{
			if (dto == null || !dto.SubstationId.HasValue)
				return "-";
			string name = substationName?.Invoke(dto.SubstationId.Value);
			return string.IsNullOrWhiteSpace(name) ? dto.SubstationId.Value.ToString() : name;
		}

		private static string FormatParamValue(string value) => value ?? string.Empty;

		private const string CommentAddedPrefix = "Добавлен комментарий: ";

		/// <summary>
		/// Тело комментария для колонки <see cref="ChangesText"/>: без служебного префикса и без подсветки.
		/// </summary>
		private static string FormatCommentBody(string comment)
		{
			if (string.IsNullOrWhiteSpace(comment))
			{
				return null;
			}
			// Ordinal comparison strips exactly the prefix that AddComment writes into the history
			// comment.
			if (comment.StartsWith(CommentAddedPrefix, StringComparison.Ordinal))
			{
				return comment.Substring(CommentAddedPrefix.Length);
			}

			return comment;
		}

		/// <summary>
		/// Примечание к команде commit/supersede/delete.
		/// </summary>
		private static string FormatNote(string comment)
		{
			if (!string.IsNullOrWhiteSpace(comment))
			{
				return comment;
			}

			return null;
		}
	}

	/// <summary>Один фрагмент текста ячейки «Отличия» с признаком подсветки.</summary>
	public class OperjAuditDiffPiece
	{
		public string Text { get; set; } = string.Empty;

		public bool IsChanged { get; set; }

		public bool IsHighlighted => IsChanged && !string.IsNullOrWhiteSpace(Text);
	}
}
