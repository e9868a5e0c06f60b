/*
 * Wraps a user-defined tag with bindable link flags, and hands every custom tag item the owner's
 * shared remove and edit commands.
 */
using System.Windows.Input;
using Belbeno.Oik.Modules.Documents.Data;

namespace Belbeno.Oik.Modules.Documents.Documents.DocumentsManager
{
	internal class CustomTagProxy : TagProxy
	{
		public new CustomTag Data => (CustomTag)base.Data;

		private bool _isLinkImageVisible;
		public bool IsLinkImageVisible
		{
			get => _isLinkImageVisible;
			set
			{
				if (_isLinkImageVisible == value)
				{
					return;
				}

				SetPropertyValue(ref _isLinkImageVisible, value);
				OnPropertyChanged();
			}
		}

		private bool _canLink;
		public bool CanLink
		{
			get => _canLink;
			set
			{
				if (_canLink == value)
				{
					return;
				}

				SetPropertyValue(ref _canLink, value);
				OnPropertyChanged();
			}
		}

		public ICommand RemoveCommand { get; }

		public ICommand EditCommand { get; }

		public CustomTagProxy(DocumentsManagerViewModel owner, CustomTag tag)
			: base(owner, tag)
		{
			// The owner's command properties are read once here, so each proxy keeps the command
			// objects the owner exposed at construction time.
			RemoveCommand = owner.TagRemoveCommand;
			EditCommand = owner.TagEditCommand;
		}
	}
}
