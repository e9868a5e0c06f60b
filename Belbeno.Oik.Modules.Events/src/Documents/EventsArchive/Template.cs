/*
 * Wraps a stored named item as an event filter template inside a list owned by
 * TemplateListViewModel. Its commands come from the owner, and a locked template gets only the
 * apply command, so its remove, update and move commands stay null. The move checks keep unlocked
 * templates from crossing into the locked block.
 */
using System.Windows.Input;
using AppBaseNs.DataServices;
using AppBaseNs.DataPresentation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Events.Documents.EventsArchive
{
    public class Template : DbNamedItem
    {
        private readonly TemplateListViewModel _owner;

        public Template(TemplateListViewModel owner, DbNamedItemDto dto)
        {
            _owner = owner;
            // DTO fields are copied onto this item first, because IsLocked is read from them
            // below.
            dto.CopyTo(this);
            ApplyCommand = _owner.TemplateApplyCommand;
            if (!IsLocked)
            {
                RemoveCommand = _owner.TemplateRemoveCommand;
                UpdateCommand = _owner.TemplateUpdateCommand;
                UpCommand = _owner.TemplateUpCommand;
                DownCommand = _owner.TemplateDownCommand;
            }
        }

        public ICommand ApplyCommand { get; }

        public ICommand RemoveCommand { get; }

        public ICommand UpdateCommand { get; }

        public ICommand UpCommand { get; }

        public ICommand DownCommand { get; }

        public bool CanMoveUp()
        {
            if (IsLocked)
            {
                return false;
            }
            var itemIndex = _owner.Templates.IndexOf(this);
            // At index 0, or when the item is not in the list (-1), there is nothing above to swap
            // with.
            if (itemIndex < 1)
            {
                return false;
            }
            // A move is allowed only next to an item with the same lock state. Locked items
            // already returned false, so the neighbour must be unlocked.
            return _owner.Templates[itemIndex - 1].IsLocked == IsLocked;
        }

        public bool CanMoveDown()
        {
            if (IsLocked)
            {
                return false;
            }
            var itemIndex = _owner.Templates.IndexOf(this);
            if (itemIndex == _owner.Templates.Count - 1)
            {
                return false;
            }
            return _owner.Templates[itemIndex + 1].IsLocked == IsLocked;
        }

        public TmEventFilter ToFilter()
        {
            return DbService.DtoToEventFilter(Json1, XmlContent);
        }
    }
}
