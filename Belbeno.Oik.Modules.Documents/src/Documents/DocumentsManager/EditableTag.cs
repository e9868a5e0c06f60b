/*
 * Editable model of a tag that holds its id, its name and its favourites flag, with Display
 * attributes supplying the field labels. LocateEditorInterfaceType returns ITagEditor, the
 * contract TagEditor is exported under, which ties this model to that editor.
 */
using System;
using System.ComponentModel.DataAnnotations;
using AppBaseNs;
using Belbeno.Oik.Modules.Documents.Interfaces;
using AppBaseNs.DataPresentation;

namespace Belbeno.Oik.Modules.Documents.Documents.DocumentsManager
{
	public class EditableTag : EditableModel
	{
		public override string EntityName => "Тег";

		private Guid _id;
		private string _name;
		private bool _isTop;


		protected override Type LocateEditorInterfaceType()
		{
			return typeof(ITagEditor);
		}

		[Display(Name = "ИД")]
		public Guid Id
		{
			get => _id;
			set
			{
				if (_id == value)
				{
					return;
				}

				_id = value;
				OnPropertyChanged();
			}
		}

		[Display(Name = "Наименование")]
		public string Name
		{
			get => _name;
			set
			{
				// The comparison is ordinal, so names that differ only in letter case still count
				// as a change.
				if (string.Equals(_name, value, StringComparison.Ordinal))
				{
					return;
				}

				SetPropertyValue(ref _name, value);
				OnPropertyChanged();
			}
		}

		[Display(Name = "В коллекции \"Избранное\"")]
		public bool IsTop
		{
			get => _isTop;
			set
			{
				if (_isTop == value)
				{
					return;
				}

				SetPropertyValue(ref _isTop, value);
				OnPropertyChanged();
			}
		}
	}
}
