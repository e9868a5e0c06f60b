/*
 * Links a tag address to a cached TmTag and keeps that cache consistent with the address:
 * TryEnsureTmTag creates or replaces the tag, ValidateTmTag drops a stale one and TryApplyTmTag
 * accepts only a tag with the same address.
 */
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Map.Documents.Common {
	public class TagSlot {
		public TagPurpose TagPurpose { get; set; }
		public string Caption { get; set; }
		public TmAddr TmAddr { get; set; }
		/// <summary>
		/// Null when the caption is empty and no tag is cached.
		/// </summary>
		public string CaptionOrName => string.IsNullOrEmpty(Caption) ? TmTag?.Name : Caption;
		public TmTag TmTag { get; set; }


		#region Methods

		// Точку пробуем до конца инициализировать. Т.е. получаем TmTag из TmAddr.
		// Для инициализации TmTag достаточно обратиться только по адресу.
		public TmTag TryEnsureTmTag() {
			if (TmAddr == null) {
				TmTag = null;
				return null;
			}
			// A cached tag for another address, e.g. after TmAddr was reassigned, is dropped so
			// the next line builds a fresh one.
			if (TmTag != null && TmTag.TmAddr != TmAddr) {
				TmTag = null;
			}
			return TmTag ?? (TmTag = TmTag.Create(TmAddr));
		}

		public bool ValidateTmTag() {
			if (TmTag == null) {
				return false;
			}
			if (TmTag.TmAddr == TmAddr) {
				return true;
			}
			TmTag = null;
			return false;
		}

		public bool TryApplyTmTag(TmTag newTmTag) {
			if (newTmTag == null || newTmTag.TmAddr != TmAddr) {
				return false;
			}
			TmTag = newTmTag;
			return true;
		}

		public bool IsValidDefinition() {
			return TagPurpose != TagPurpose.Unknown && TmAddr != null;
		}


		#endregion
	}
}
