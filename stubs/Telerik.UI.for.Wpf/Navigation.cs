// Stand-in for Telerik UI for WPF: RadTabControl/RadTabItem, RadTreeView/RadTreeViewItem (with
// Selection/PreviewSelectionChanged, PreviewCollapsed, ItemClick and load-on-demand), RadListBox/RadListBoxItem and
// RadTileList/Tile (tiles sized by TileType in a wrapping panel). RadTreeView.SelectedItem binds two-way;
// BringPathIntoView expands a PathSeparator-joined path of TextSearch.TextPath texts and scrolls to its last item.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Telerik.Windows.Controls
{
    public class RadTabItem : TabItem { }

    public class RadTabControl : TabControl
    {
        protected override DependencyObject GetContainerForItemOverride() => new RadTabItem();
        protected override bool IsItemItsOwnContainerOverride(object item) => item is TabItem;
    }

    public class RadTreeViewItem : TreeViewItem
    {
        bool _loadRequested;

        public static readonly DependencyProperty IsLoadOnDemandEnabledProperty =
            DependencyProperty.Register(nameof(IsLoadOnDemandEnabled), typeof(bool), typeof(RadTreeViewItem), new PropertyMetadata(false));

        public bool IsLoadOnDemandEnabled
        {
            get => (bool)GetValue(IsLoadOnDemandEnabledProperty);
            set => SetValue(IsLoadOnDemandEnabledProperty, value);
        }

        public RadTreeView ParentTreeView => ItemsControlFromItemContainer(this) switch
        {
            RadTreeView tree => tree,
            RadTreeViewItem item => item.ParentTreeView,
            _ => null,
        };

        protected override DependencyObject GetContainerForItemOverride() => new RadTreeViewItem();
        protected override bool IsItemItsOwnContainerOverride(object item) => item is TreeViewItem;

        protected override void OnExpanded(RoutedEventArgs e)
        {
            base.OnExpanded(e);
            var tree = ParentTreeView;
            if (tree != null && (tree.IsLoadOnDemandEnabled || IsLoadOnDemandEnabled) && !_loadRequested && Items.Count == 0)
            {
                _loadRequested = true;
                RaiseEvent(new RadRoutedEventArgs(RadTreeView.LoadOnDemandEvent, this));
            }
        }

        // A handled PreviewCollapsed keeps the item expanded.
        protected override void OnCollapsed(RoutedEventArgs e)
        {
            var preview = new RadRoutedEventArgs(RadTreeView.PreviewCollapsedEvent, this);
            RaiseEvent(preview);
            if (preview.Handled)
            {
                IsExpanded = true;
                return;
            }
            base.OnCollapsed(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (!e.Handled && ReferenceEquals(ContainerFromElement(this, e.OriginalSource as DependencyObject), this))
                RaiseEvent(new RadRoutedEventArgs(RadTreeView.ItemClickEvent, this));
        }
    }

    /// <summary>A tree whose SelectedItem can be set, with PreviewSelectionChanged (a handled preview keeps the old selection) and SelectionChanged.</summary>
    public class RadTreeView : TreeView
    {
        public static readonly RoutedEvent SelectionChangedEvent =
            EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble, typeof(SelectionChangedEventHandler), typeof(RadTreeView));

        public static readonly RoutedEvent PreviewSelectionChangedEvent =
            EventManager.RegisterRoutedEvent("PreviewSelectionChanged", RoutingStrategy.Tunnel, typeof(SelectionChangedEventHandler), typeof(RadTreeView));

        public static readonly RoutedEvent ItemClickEvent =
            EventManager.RegisterRoutedEvent("ItemClick", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadTreeView));

        public static readonly RoutedEvent LoadOnDemandEvent =
            EventManager.RegisterRoutedEvent("LoadOnDemand", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadTreeView));

        public static readonly RoutedEvent PreviewCollapsedEvent =
            EventManager.RegisterRoutedEvent("PreviewCollapsed", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadTreeView));

        bool _reverting;

        public bool IsLoadOnDemandEnabled { get; set; }

        public static readonly new DependencyProperty SelectedItemProperty =
            DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(RadTreeView),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((RadTreeView)d).Select(e.NewValue)));

        bool _syncing;

        public new object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        /// <summary>
        /// A fixed constant in this stub; Telerik's RadTreeView exposes PathSeparator as a settable
        /// property with this backslash as its default.
        /// </summary>
        const string PathSeparator = "\\";

        void Select(object value)
        {
            if (_syncing) return;
            if (value == null)
            {
                if (ItemContainerGeneratorFor(base.SelectedItem) is TreeViewItem current) current.IsSelected = false;
                return;
            }
            if (ItemContainerGeneratorFor(value) is TreeViewItem item) item.IsSelected = true;
        }

        void SyncSelectedItem(object value)
        {
            _syncing = true;
            try
            {
                SetCurrentValue(SelectedItemProperty, value);
            }
            finally
            {
                _syncing = false;
            }
        }

        /// <summary>
        /// Expands the items along path (their TextSearch.TextPath texts joined by PathSeparator) and scrolls the last one
        /// into view, offset keeping that much room to its left and above it. It is selected if it is the SelectedItem.
        /// </summary>
        public void BringPathIntoView(string path, Point offset = default)
        {
            if (string.IsNullOrEmpty(path)) return;
            var textPath = TextSearch.GetTextPath(this);
            ItemsControl parent = this;
            TreeViewItem container = null;
            foreach (var part in path.Split(PathSeparator))
            {
                if (container != null)
                {
                    container.IsExpanded = true;
                    container.UpdateLayout();
                }
                object found = null;
                foreach (var item in parent.Items)
                    if (TextOf(item, textPath) == part) { found = item; break; }
                if (found == null) return;
                if (parent.ItemContainerGenerator.ContainerFromItem(found) is not TreeViewItem next)
                {
                    parent.UpdateLayout();
                    next = parent.ItemContainerGenerator.ContainerFromItem(found) as TreeViewItem;
                }
                if (next == null) return;
                container = next;
                parent = next;
            }
            if (Equals(parent.ItemContainerGenerator.ItemFromContainer(container), SelectedItem) || Equals(container.DataContext, SelectedItem))
                container.IsSelected = true;
            container.BringIntoView(new Rect(-offset.X, -offset.Y, container.ActualWidth + offset.X, container.ActualHeight + offset.Y));
        }

        static string TextOf(object item, string textPath)
        {
            if (string.IsNullOrEmpty(textPath)) return item is TreeViewItem t ? t.Header?.ToString() : item?.ToString();
            var value = item;
            foreach (var name in textPath.Split('.'))
                value = value?.GetType().GetProperty(name)?.GetValue(value);
            return value?.ToString();
        }

        public event SelectionChangedEventHandler SelectionChanged
        {
            add => AddHandler(SelectionChangedEvent, value);
            remove => RemoveHandler(SelectionChangedEvent, value);
        }

        public event SelectionChangedEventHandler PreviewSelectionChanged
        {
            add => AddHandler(PreviewSelectionChangedEvent, value);
            remove => RemoveHandler(PreviewSelectionChangedEvent, value);
        }

        public event RadRoutedEventHandler ItemClick
        {
            add => AddHandler(ItemClickEvent, value);
            remove => RemoveHandler(ItemClickEvent, value);
        }

        public event RadRoutedEventHandler PreviewCollapsed
        {
            add => AddHandler(PreviewCollapsedEvent, value);
            remove => RemoveHandler(PreviewCollapsedEvent, value);
        }

        public event RadRoutedEventHandler LoadOnDemand
        {
            add => AddHandler(LoadOnDemandEvent, value);
            remove => RemoveHandler(LoadOnDemandEvent, value);
        }

        TreeViewItem ItemContainerGeneratorFor(object item)
        {
            if (item == null) return null;
            if (item is TreeViewItem t) return t;
            return Find(this, item);

            static TreeViewItem Find(ItemsControl parent, object item)
            {
                if (parent.ItemContainerGenerator.ContainerFromItem(item) is TreeViewItem found) return found;
                foreach (var child in parent.Items)
                    if (parent.ItemContainerGenerator.ContainerFromItem(child) is TreeViewItem c && Find(c, item) is { } f)
                        return f;
                return null;
            }
        }

        protected override DependencyObject GetContainerForItemOverride() => new RadTreeViewItem();
        protected override bool IsItemItsOwnContainerOverride(object item) => item is TreeViewItem;

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            base.OnSelectedItemChanged(e);
            if (_reverting) return;
            IList removed = e.OldValue == null ? Array.Empty<object>() : new[] { e.OldValue };
            IList added = e.NewValue == null ? Array.Empty<object>() : new[] { e.NewValue };
            var preview = new SelectionChangedEventArgs(PreviewSelectionChangedEvent, removed, added);
            RaiseEvent(preview);
            if (preview.Handled)
            {
                SyncSelectedItem(e.OldValue);
                _reverting = true;
                try
                {
                    if (ItemContainerGeneratorFor(e.NewValue) is TreeViewItem n) n.IsSelected = false;
                    if (ItemContainerGeneratorFor(e.OldValue) is TreeViewItem o) o.IsSelected = true;
                }
                finally
                {
                    _reverting = false;
                }
                return;
            }
            SyncSelectedItem(e.NewValue);
            RaiseEvent(new SelectionChangedEventArgs(SelectionChangedEvent, removed, added));
        }
    }

    public class RadListBoxItem : ListBoxItem { }

    public class RadListBox : ListBox
    {
        public static readonly DependencyProperty DragDropBehaviorProperty =
            DependencyProperty.Register(nameof(DragDropBehavior), typeof(Telerik.Windows.DragDrop.Behaviors.ListBoxDragDropBehavior), typeof(RadListBox));

        public Telerik.Windows.DragDrop.Behaviors.ListBoxDragDropBehavior DragDropBehavior
        {
            get => (Telerik.Windows.DragDrop.Behaviors.ListBoxDragDropBehavior)GetValue(DragDropBehaviorProperty);
            set => SetValue(DragDropBehaviorProperty, value);
        }

        protected override DependencyObject GetContainerForItemOverride() => new RadListBoxItem();
        protected override bool IsItemItsOwnContainerOverride(object item) => item is ListBoxItem;
    }

    /// <summary>A tile: one cell (Single), two cells wide (Double) or two by two (Quadruple).</summary>
    public class Tile : ListBoxItem
    {
        public const double CellSize = 150;

        public static readonly DependencyProperty TileTypeProperty =
            DependencyProperty.Register(nameof(TileType), typeof(TileType), typeof(Tile), new PropertyMetadata(TileType.Single, (d, _) => ((Tile)d).ApplySize()));

        public Tile() => ApplySize();

        public TileType TileType
        {
            get => (TileType)GetValue(TileTypeProperty);
            set => SetValue(TileTypeProperty, value);
        }

        public int DisplayIndex { get; set; }

        void ApplySize()
        {
            Width = TileType switch
            {
                TileType.Small => CellSize / 2 - 2,
                TileType.Single => CellSize,
                _ => CellSize * 2 + 4,
            };
            Height = TileType switch
            {
                TileType.Quadruple => CellSize * 2 + 4,
                TileType.Small or TileType.Label => CellSize / 2 - 2,
                _ => CellSize,
            };
            Margin = new Thickness(2);
        }
    }

    public class AutoGeneratingTileEventArgs : RadRoutedEventArgs
    {
        public AutoGeneratingTileEventArgs(Tile tile) => Tile = tile;
        public Tile Tile { get; }
    }

    /// <summary>Tiles for its items in a wrapping panel; AutoGeneratingTile lets the owner style each generated tile.</summary>
    public class RadTileList : ListBox
    {
        public RadTileList()
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel)));
            ScrollViewer.SetHorizontalScrollBarVisibility(this, ScrollBarVisibility.Disabled);
        }

        public event EventHandler<AutoGeneratingTileEventArgs> AutoGeneratingTile;

        protected override DependencyObject GetContainerForItemOverride() => new Tile();
        protected override bool IsItemItsOwnContainerOverride(object item) => item is Tile;

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            if (element is Tile tile && !ReferenceEquals(tile, item))
            {
                tile.DisplayIndex = Items.IndexOf(item);
                AutoGeneratingTile?.Invoke(this, new AutoGeneratingTileEventArgs(tile));
            }
        }
    }
}
