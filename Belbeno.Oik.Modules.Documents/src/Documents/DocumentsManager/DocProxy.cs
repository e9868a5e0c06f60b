/*
 * Wraps a document for the documents manager and keeps its custom tag proxies in a bindable
 * collection, which is created only when a tag is first added. Proxies compare equal and hash by
 * the document's Id, so collections treat two wrappers of the same document as one.
 */
using Belbeno.Oik.Modules.Documents.Data;
using Tin.Core;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Documents.Models;

namespace Belbeno.Oik.Modules.Documents.Documents.DocumentsManager
{
	internal class DocProxy : LightModel
	{
		public DocumentsManagerViewModel Owner { get; }
		public Doc Data { get; }

		private BindableCollection<CustomTagProxy> _tags;
		public BindableCollection<CustomTagProxy> Tags
		{
			get => _tags;
			private set
			{
				if (Equals(_tags, value))
				{
					return;
				}

				_tags = value;
				OnPropertyChanged();
			}
		}


		public DocProxy(DocumentsManagerViewModel owner, Doc doc)
		{
			Owner = owner;
			Data = doc;
		}

		#region Equatable

		public override int GetHashCode() => Data.Id.GetHashCode();

		public override bool Equals(object obj) => obj as DocProxy is { } other && Equals(other);

		public bool Equals(DocProxy other) => Data.Id == other?.Data.Id;

		#endregion

		//---------- Tags ---------------------------------------------------------

		public BindableCollection<CustomTagProxy> EnsureTags()
		{
			// Lazily creates the collection and assigns it through the setter, which raises the
			// Tags change notification once.
			return Tags ??= new BindableCollection<CustomTagProxy>();
		}

		public void AddTag(CustomTagProxy tag)
		{
			EnsureTags().Add(tag);
		}

		public void RemoveTag(CustomTagProxy tag)
		{
			// Tags is null until a tag has been added, and removing from it then does nothing.
			Tags?.Remove(tag);
		}
	}
}
