/*
 * A page model whose editable fields live in a private struct, so IEditableObject can snapshot and
 * restore them by plain assignment. BeginEdit copies _data into _backupData, the setters change
 * _data through SetPropertyValue, CancelEdit copies the backup back and calls Refresh, and EndEdit
 * keeps the current values. Only PageData fields take part, so Id, OwnerId, XmlContent and
 * IsDeleted are never rolled back.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Belbeno.Oik.Utils;
using Tin.Core;

namespace AppBaseNs.DataServices {
	public class OldPage : ModelBase, IEditableObject {
		private PageData _data;
		private PageData _backupData;
		private bool _inTxn;

		public OldPage() {
		}

		[Display(Name = "ИД")]
		public Guid Id { get; internal set; }

		[Display(Name = "Имя")]
		public string Name {
			get => _data.Name;
			set => SetPropertyValue(ref _data.Name, value);
		}

		[Display(Name = "Владелец")]
		public int OwnerId { get; internal set; }

		[Display(Name = "Порядок сортировки")]
		public int OrderIx {
			get => _data.OrderIx;
			set => SetPropertyValue(ref _data.OrderIx, value);
		}

		[Display(Name = "Содержимое")]
		public string ContentInfo {
			get => _contentInfo;
			// ContentInfo is stored outside _data, so CancelEdit leaves it unchanged.
			set => SetPropertyValue(ref _contentInfo, value);
		}

		[Display(Name = "Общий доступ")]
		public bool IsPublic {
			get => _data.IsPublic;
			set => SetPropertyValue(ref _data.IsPublic, value);
		}

		[Display(Name = "Описание")]
		public string Description {
			get => _data.Description;
			set => SetPropertyValue(ref _data.Description, value);
		}

		public string XmlContent { get; internal set; }
		public bool IsDeleted { get; internal set; }

		/// <summary>
		/// Assigning a struct copies every field, which makes _backupData a real snapshot rather
		/// than a shared reference.
		/// </summary>
		private struct PageData {
			internal string Name;
			internal string Description;
			internal bool IsPublic;
			internal int OrderIx;
		}

		private string _contentInfo;

		public void BeginEdit() {
			GlobalUtil.ConsoleDebug("BeginEdit Start");
			// A second BeginEdit during an edit is ignored, so the backup keeps the values from
			// the first call.
			if (!_inTxn) {
				GlobalUtil.ConsoleDebug("BeginEdit Work");
				_backupData = _data;
				_inTxn = true;
			}
			GlobalUtil.ConsoleDebug("BeginEdit End");
		}

		public void CancelEdit() {
			GlobalUtil.ConsoleDebug("CancelEdit Start");
			if (_inTxn) {
				GlobalUtil.ConsoleDebug("CancelEdit Work");
				_data = _backupData;
				_inTxn = false;
				Refresh();
			}
			GlobalUtil.ConsoleDebug("CancelEdit End");
		}

		public void EndEdit() {
			GlobalUtil.ConsoleDebug("EndEdit Start");
			if (_inTxn) {
				GlobalUtil.ConsoleDebug("EndEdit Work");
				_backupData = _data;
				_inTxn = false;
			}
			GlobalUtil.ConsoleDebug("EndEdit End");
		}
	}
}
