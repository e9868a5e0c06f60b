/*
 * Shows a modal dialog where the user sets the visibility and width in cells of the shell's four
 * bars. ShowModal creates the view model, runs Prepare to copy each bar's current state into an
 * Item, then shows it through the global modal service. On OK, ValidateOk first dry-runs every
 * change with TestUpdateBar to count the widgets that would be removed. If that count is above
 * zero, it asks the user to confirm. It then applies the changes with UpdateBar, capping each
 * width at 10 cells. Items are kept in a fixed order: top, bottom, left, right.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Dialogs;
using Caliburn.Micro;

namespace AppBaseNs.Ui.SingletonDocuments.BarsManager;

public class BarListVm : DialogBase
{
    /// <summary>
    /// Set in Prepare; ValidateOk and ApplyItem read it, so Prepare must run before the dialog can
    /// be confirmed.
    /// </summary>
    private IInfrastructure _infr;
    private Item _topItem;
    private Item _bottomItem;
    private Item _leftItem;
    private Item _rightItem;

    public List<Item> Items { get; private set; }

    public override ResizeMode ResizeMode => ResizeMode.NoResize;

    /// <summary>
    /// The constructor is private so that instances come only from ShowModal, which calls Prepare
    /// before showing.
    /// </summary>
    private BarListVm()
    {
    }

    protected override string GetShortDisplayName() => "Видимость и размер панелей";

    protected override void OnBaseCreated()
    {
        base.OnBaseCreated();

        OverrideViewType(typeof(BarListView));
    }

    public static void ShowModal()
    {
        var vm = new BarListVm();
        vm.Prepare();
        IoC.Get<IGlobalModalService>().ShowModal(vm);
    }

    private void Prepare()
    {
        _infr = Infrastructure;

        _topItem = CreateItem(Dock.Top, "Сверху", _infr.Shell.TopBar);
        _bottomItem = CreateItem(Dock.Bottom, "Снизу", _infr.Shell.BottomBar);
        _leftItem = CreateItem(Dock.Left, "Слева", _infr.Shell.LeftBar);
        _rightItem = CreateItem(Dock.Right, "Справа", _infr.Shell.RightBar);

        Items = new List<Item>
        {
            _topItem,
            _bottomItem,
            _leftItem,
            _rightItem
        };
    }

    /// <summary>
    /// A missing bar, or one with width zero or less, yields a disabled item of width 1, so
    /// enabling it in the dialog starts at one cell. A bar of width 3 yields an enabled item of
    /// width 3.
    /// </summary>
    private Item CreateItem(Dock dock, string name, IGridBar bar)
    {
        var item = new Item
        {
            Dock = dock,
            Name = name,
            WidthInCells = 1,
            IsEnabled = false
        };

        // The property pattern also matches null, so a null bar takes this branch.
        if (bar is not { WidthInCells: > 0 })
        {
            return item;
        }

        item.WidthInCells = bar.WidthInCells;
        item.IsEnabled = true;
        return item;
    }

    protected override bool ValidateOk()
    {
        var itemCountWillBeRemoved = 0;
        IterateItems(item =>
        {
            // Clamps the tested width to 10, the same cap ApplyItem uses, so the count matches
            // what will be applied; a width of 15 is tested as 10.
            _infr.Shell.TestUpdateBar(item.Dock, item.IsEnabled, Math.Min(item.WidthInCells, 10), out var count);
            itemCountWillBeRemoved += count;
        });

        // When no widget would be removed, the changes are applied without asking.
        if (itemCountWillBeRemoved > 0)
        {
            var options = new ConfirmDialogOptions
            {
                Title = "Требуется подтверждение",
                Content = $"Количество виджетов, которые будут удалены: {itemCountWillBeRemoved}",
                OkButtonContent = "Подтвердить изменения"
            };
            if (!_infr.WindowModalService.Confirm(options))
            {
                // Returns false without applying any bar change.
                return false;
            }
        }

        // Applies the bars only after the test and any confirmation, in the order top, bottom,
        // left, right.
        ApplyItem(_topItem);
        ApplyItem(_bottomItem);
        ApplyItem(_leftItem);
        ApplyItem(_rightItem);
        return true;
    }

    private void ApplyItem(Item item)
    {
        // Unlike ValidateOk, which clamps only the value it passes, this writes the cap back into
        // the item itself.
        if (item.WidthInCells > 10)
        {
            item.WidthInCells = 10;
        }

        _infr.Shell.UpdateBar(item.Dock, item.IsEnabled, item.WidthInCells);
    }

    /// <summary>
    /// Yields the four item fields directly rather than the Items list, in the same order.
    /// </summary>
    public IEnumerator<Item> GetItemEnumerator()
    {
        yield return _topItem;
        yield return _bottomItem;
        yield return _leftItem;
        yield return _rightItem;
    }

    private void IterateItems(Action<Item> action)
    {
        var enumerator = GetItemEnumerator();
        if (enumerator == null)
        {
            return;
        }

        while (enumerator.MoveNext())
        {
            action(enumerator.Current);
        }
    }

    /// <summary>
    /// Stops at the first item for which the callback returns true.
    /// </summary>
    private void IterateItems(Func<Item, bool> action)
    {
        var enumerator = GetItemEnumerator();
        if (enumerator == null)
        {
            return;
        }

        while (enumerator.MoveNext())
        {
            if (action(enumerator.Current))
            {
                break;
            }
        }
    }
}
