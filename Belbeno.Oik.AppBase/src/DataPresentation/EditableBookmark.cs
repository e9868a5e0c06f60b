/*
 * Bookmark properties as an editable model whose editor is located through
 * IBookmarkEditorDocument. Name, IsPublic and OrderIx live in a struct that SaveToBackup copies by
 * value and RestoreFromBackup puts back before calling Refresh.
 */
using System;
using AppBaseNs.DataServices;
using System.ComponentModel.DataAnnotations;
using AppBaseNs.Interfaces;
using AppBaseNs;
using Tin.Core;

namespace AppBaseNs.DataPresentation
{
    public class EditableBookmark : EditableModel
	{
		public override string EntityName => "Свойства закладки";

		protected override Type LocateEditorInterfaceType() => typeof(IBookmarkEditorDocument);

		public bool IsMy { get; set; }

		[Display(Name = "ИД")]
		public System.Guid Id { get; set; }

		[Display(Name = "Наименование")]
		public string Name
		{
			get => _data.Name;
			set => SetPropertyValue(ref _data.Name, value);
		}

		[Display(Name = "Владелец")]
		public int OwnerId { get; set; }

		[Display(Name = "Порядок сортировки")]
		public int OrderIx
		{
			get => _data.OrderIx;
			set => SetPropertyValue(ref _data.OrderIx, value);
		}

		[Display(Name = "Общий доступ")]
		public bool IsPublic
		{
			get => _data.IsPublic;
			// Unlike Name and OrderIx, this setter skips SetPropertyValue: it returns on an
			// unchanged value and otherwise calls Refresh.
			set
			{
				if (value == _data.IsPublic)
					return;

				_data.IsPublic = value;
				Refresh();
			}
		}

		public string? ContentInfo { get; set; }

		public string? XmlContent { get; set; }

		#region EditableModel

		public override void SaveToBackup()
		{
			_backupData = _data;
		}

		public override void RestoreFromBackup()
		{
			_data = _backupData;

			Refresh();
		}

		#endregion

		/// <summary>
		/// Copies the three fields kept in the backup struct, leaving IsMy, Id, OwnerId and the
		/// content strings untouched.
		/// </summary>
		public void WriteEditableData(EditableBookmark sample)
		{
			Name = sample.Name;
			IsPublic = sample.IsPublic;
			OrderIx = sample.OrderIx;
		}

		private EditableData _data;
		private EditableData _backupData;

		private struct EditableData
		{
			internal string Name;
			internal bool IsPublic;
			internal int OrderIx;
		}
	}
}
