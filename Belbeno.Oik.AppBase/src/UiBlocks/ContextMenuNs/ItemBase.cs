/*
 * Models context-menu entries; each concrete class reports its kind through ItemType: separator,
 * command, screen or group. GroupItem owns a bindable child collection. RadioGroupItem passes
 * itself to each CheckableItem it creates, and UncheckOthers unchecks every other checkable child.
 */
using Caliburn.Micro;
using System.Linq;
using System.Windows.Input;
using Tin.Core;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Utils;

namespace AppBaseNs.UiBlocks.ContextMenuNs
{
	public abstract class ItemBase : ModelBase
	{
		public abstract ItemType ItemType { get; }

		public bool IsSeparator => ItemType == ItemType.Separator;


		public int CustomId { get; set; }


		public virtual void CustomUpdate() { }
	}


	public class SeparatorItem : ItemBase
	{
		public override ItemType ItemType => ItemType.Separator;
	}


	public class CommandItem : PresentationItem
	{
		public override ItemType ItemType => ItemType.Command;

		public ICommand Command { get; set; }

		public object CommandParameter { get; set; }

		public string ToolTipContent { get; set; }
	}


	public class ScreenItem : PresentationItem
	{
		public override ItemType ItemType => ItemType.Screen;

		public IInnerScreen Screen { get; set; }
	}


	public class GroupItem : PresentationItem
	{
		public override ItemType ItemType => ItemType.Group;

		public BindableCollection<ItemBase> Items { get; }

		public GroupItem()
		{
			// Items is created once and exposed read-only, so children are added and removed
			// through this collection rather than by replacing it.
			Items = new BindableCollection<ItemBase>();
		}
	}


	public class RadioGroupItem : GroupItem
	{
		public CheckableItem AddItem(string displayName, bool isChecked = false)
		{
			var item = new CheckableItem(isChecked, this)
			{
				DisplayName = displayName
			};
			Items.Add(item);
			return item;
		}

		public void UncheckOthers(CheckableItem item)
		{
			// OfType skips non-checkable children such as separators, and the passed item is left
			// as it is.
			Items.OfType<CheckableItem>().ForEach(otherItem =>
			{
				if (item == otherItem) return;
				otherItem.SetIsChecked(false);
			});
		}
	}
}
