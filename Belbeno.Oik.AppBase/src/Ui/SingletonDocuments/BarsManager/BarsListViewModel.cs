/*
 * Builds and runs a modal dialog for turning the shell's four edge bars on or off and setting
 * their width in cells. ShowModal creates the view model, calls Prepare to read the current state
 * of each bar into one Item, then hands it to the global modal service. When the user confirms,
 * ValidateOk first asks the shell how many widgets each change would remove and asks for
 * confirmation if any would go. Only then does it apply the four items in top, bottom, left, right
 * order.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Controls;
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Dialogs;
using Caliburn.Micro;
using Tin.Core;

namespace AppBaseNs.Ui.SingletonDocuments.BarsManager
{
    public class BarsListViewModel : DialogBase
    {
        IInfrastructure _infr;
        Item _topItem;
        Item _bottomItem;
        Item _leftItem;
        Item _rightItem;

        /// <summary>
        /// The constructor is private, so this is the only way to get an instance, and it
        /// guarantees Prepare has filled the items before the dialog is shown.
        /// </summary>
        public static void ShowModal()
        {
            var viewModel = new BarsListViewModel();
            viewModel.Prepare();
            IoC.Get<IGlobalModalService>().ShowModal(viewModel);
        }

        public List<Item> Items { get; private set; }

        public override ResizeMode ResizeMode
        {
            get { return ResizeMode.NoResize; }
        }

        private BarsListViewModel()
        {
        }

        protected override string GetShortDisplayName()
        {
            return "Видимость и размер панелей";
        }

        /// <summary>
        /// Must run before the dialog is displayed: Items and the four item fields stay null until
        /// it runs, and ValidateOk reads those fields.
        /// </summary>
        private void Prepare()
        {
            _infr = Infrastructure;
            _topItem = CreateItem(Dock.Top, "Сверху", _infr.Shell.TopBar);
            _bottomItem = CreateItem(Dock.Bottom, "Снизу", _infr.Shell.BottomBar);
            _leftItem = CreateItem(Dock.Left, "Слева", _infr.Shell.LeftBar);
            _rightItem = CreateItem(Dock.Right, "Справа", _infr.Shell.RightBar);
            Items = new List<Item>() { _topItem, _bottomItem, _leftItem, _rightItem };
        }

        /// <summary>
        /// A missing bar or one with a width of zero or less gives a disabled item with width 1.
        /// For example, a null TopBar gives (disabled, 1), while a bar three cells wide gives
        /// (enabled, 3).
        /// </summary>
        private Item CreateItem(Dock dock, string name, IGridBar bar)
        {
            var item = new Item { Dock = dock, Name = name, WidthInCells = 1, IsEnabled = false };

            if (bar == null || (bar.WidthInCells<=0))
                return item;

            item.WidthInCells = bar.WidthInCells;
            item.IsEnabled = true;

            return item;
        }

        /// <summary>
        /// Works in two passes so nothing changes unless the user agrees. TestUpdateBar reports how
        /// many widgets each bar change would remove, and the counts are summed. If the total is
        /// above zero and the confirmation is declined, the method returns false without applying
        /// anything.
        /// </summary>
        protected override bool ValidateOk()
        {
            var itemCountWillBeRemoved = 0;
            IterateItems(item =>
            {
                int itemsRemoveCount;
                // The width is capped at 10 here, as ApplyItem does, so the test sees the same
                // width that will later be applied.
                _infr.Shell.TestUpdateBar(item.Dock, item.IsEnabled, Math.Min(item.WidthInCells, 10), out itemsRemoveCount);
                itemCountWillBeRemoved += itemsRemoveCount;
            });

            if (itemCountWillBeRemoved > 0)
            {
                var options = new ConfirmDialogOptions();
                options.Title = "Требуется подтверждение";
                options.Content = $"Количество виджетов, которые будут удалены: {itemCountWillBeRemoved}";
                options.OkButtonContent = "Подтвердить изменения";

                if (!_infr.WindowModalService.Confirm(options))
                    return false;
            }

            ApplyItem(_topItem);
            ApplyItem(_bottomItem);
            ApplyItem(_leftItem);
            ApplyItem(_rightItem);

            return true;
        }

        /// <summary>
        /// Writes the cap back into the item before updating the bar, so the item shows the width
        /// that was actually applied.
        /// </summary>
        private void ApplyItem(Item item)
        {
            if (item.WidthInCells > 10)
                item.WidthInCells = 10;

            _infr.Shell.UpdateBar(item.Dock, item.IsEnabled, item.WidthInCells);
        }

        public IEnumerator<Item> GetItemEnumerator()
        {
            yield return _topItem;
            yield return _bottomItem;
            yield return _leftItem;
            yield return _rightItem;
        }

        /// <summary>
        /// Runs the action on the four items in the order the enumerator yields them: top, bottom,
        /// left, right.
        /// </summary>
        private void IterateItems(System.Action<Item> action)
        {
            var items = GetItemEnumerator();
            if (items == null)
                return;

            while (items.MoveNext())
            {
                action(items.Current);
            }
        }

        /// <summary>
        /// Stops at the first item for which the function returns true.
        /// </summary>
        private void IterateItems(System.Func<Item, bool> action)
        {
            var items = GetItemEnumerator();
            if (items == null)
                return;

            while (items.MoveNext())
            {
                if (action(items.Current))
                    return;
            }
        }
    }

    /// <summary>
    /// One row per shell edge. Dock chooses which bar TestUpdateBar and UpdateBar act on, and
    /// IsEnabled and WidthInCells hold the state being edited.
    /// </summary>
    public class Item : ModelBase
    {
        bool _isEnabled;
        string _name;
        int _widthInCells;

        public Dock Dock { get; set; }

        [Display(Name = "")]
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetPropertyValue(ref _isEnabled, value); }
        }

        [Display(Name = "Панель")]
        [ReadOnly(true)]
        public string Name
        {
            get { return _name; }
            set { SetPropertyValue(ref _name, value); }
        }

        [Display(Name = "Размер")]
        [Range(1, 5)]
        public int WidthInCells
        {
            get { return _widthInCells; }
            set { SetPropertyValue(ref _widthInCells, value); }
        }

    }


}
