/*
 * Wraps one tag-list record for the manager panel. The constructor copies the record onto itself
 * through the owner's mapper, then takes its commands from the owner view model.
 */
using System.Windows.Input;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.TmBrowser.DataPresentation;
using Belbeno.Oik.Utils;
using Tin.Core;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.TmTagListsManager
{
  public class Item : EditableTagList
  {
    public ICommand RemoveCommand { get; }
    public ICommand OpenCommand { get; }
    public ICommand EditProperties { get; }
    public ICommand EditContentCommand { get; }

    public Item(TmTagListsManagerVm owner, TmTagListDto dto)
    {
      owner.Infr.Mapper.Map<TmTagListDto, EditableTagList>(dto, this);
      OpenCommand = owner.ItemOpenInNewTabCommand;
      // IsMy is read after the mapping has filled it. Remove, property editing and content editing
      // are wired only for own lists; otherwise those commands stay null.
      if (IsMy)
      {
        RemoveCommand = owner.ItemRemoveCommand;
        EditProperties = owner.ItemEditPropertiesCommand;
        EditContentCommand = owner.EditContentCommand;
      }
    }

    public override string ToString()
    {
      return Name;
    }
  }
}
