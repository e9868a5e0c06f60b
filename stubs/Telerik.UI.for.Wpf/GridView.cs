// Stand-in for Telerik UI for WPF, RadGridView (Telerik.Windows.Controls, .GridView): a WPF DataGrid
// whose columns are GridViewColumns, whose rows and cells are GridViewRow/GridViewCell (so styles
// written for them apply), and which filters its rows through FilterDescriptors and the columns' filters;
// FilteringDropDown, a funnel button whose popup holds a filtering UI while IsDropDownOpen.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls
{
    public enum GridViewLengthUnitType { Auto, Pixel, SizeToCells, SizeToHeader, Star }

    /// <summary>A column width: pixels, star share or auto (written like a DataGrid width: "120", "*", "2*", "Auto").</summary>
    [TypeConverter(typeof(GridViewLengthConverter))]
    public struct GridViewLength : IEquatable<GridViewLength>
    {
        public GridViewLength(double value) : this(value, GridViewLengthUnitType.Pixel) { }

        public GridViewLength(double value, GridViewLengthUnitType type)
        {
            Value = value;
            UnitType = type;
        }

        public double Value { get; set; }
        public GridViewLengthUnitType UnitType { get; set; }
        public bool IsAuto => UnitType == GridViewLengthUnitType.Auto;

        public static GridViewLength Auto => new(1, GridViewLengthUnitType.Auto);

        public static implicit operator DataGridLength(GridViewLength l) => new(l.Value, (DataGridLengthUnitType)l.UnitType);
        public static implicit operator GridViewLength(DataGridLength l) => new(l.Value, (GridViewLengthUnitType)l.UnitType);
        public static implicit operator GridViewLength(double pixels) => new(pixels);

        public bool Equals(GridViewLength other) => Value.Equals(other.Value) && UnitType == other.UnitType;
        public override bool Equals(object obj) => obj is GridViewLength l && Equals(l);
        public override int GetHashCode() => HashCode.Combine(Value, UnitType);
        public static bool operator ==(GridViewLength a, GridViewLength b) => a.Equals(b);
        public static bool operator !=(GridViewLength a, GridViewLength b) => !a.Equals(b);
        public override string ToString() => new DataGridLengthConverter().ConvertToInvariantString((DataGridLength)this);
    }

    public class GridViewLengthConverter : TypeConverter
    {
        static readonly DataGridLengthConverter Inner = new();

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => Inner.CanConvertFrom(context, sourceType);
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) => Inner.CanConvertTo(context, destinationType);
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) => (GridViewLength)(DataGridLength)Inner.ConvertFrom(context, culture, value);
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
            => Inner.ConvertTo(context, culture, value is GridViewLength l ? (DataGridLength)l : value, destinationType);
    }

    /// <summary>A grid column; its cells show CellTemplate over the row's item.</summary>
    public class GridViewColumn : DataGridColumn
    {
        public GridViewColumn() => ColumnFilterDescriptor = new ColumnFilterDescriptor(this);

        public static readonly DependencyProperty CellTemplateProperty =
            DependencyProperty.Register(nameof(CellTemplate), typeof(DataTemplate), typeof(GridViewColumn), new PropertyMetadata(null, (d, _) => ((GridViewColumn)d).NotifyPropertyChanged(nameof(CellTemplate))));

        public static readonly DependencyProperty UniqueNameProperty =
            DependencyProperty.Register(nameof(UniqueName), typeof(string), typeof(GridViewColumn));

        public DataTemplate CellTemplate
        {
            get => (DataTemplate)GetValue(CellTemplateProperty);
            set => SetValue(CellTemplateProperty, value);
        }

        public string UniqueName
        {
            get => (string)GetValue(UniqueNameProperty) ?? Header?.ToString();
            set => SetValue(UniqueNameProperty, value);
        }

        public Style HeaderCellStyle
        {
            get => HeaderStyle;
            set => HeaderStyle = value;
        }

        public new GridViewLength Width
        {
            get => base.Width;
            set => base.Width = value;
        }

        public bool IsVisible
        {
            get => Visibility == Visibility.Visible;
            set => Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        public RadGridView DataControl => DataGridOwner as RadGridView;

        public IColumnFilterDescriptor ColumnFilterDescriptor { get; }

        /// <summary>A custom filtering UI for the column; it is prepared with the column when set.</summary>
        public IFilteringControl FilteringControl
        {
            get => _filteringControl;
            set
            {
                _filteringControl = value;
                value?.Prepare(this);
            }
        }

        IFilteringControl _filteringControl;

        public void ClearFilters()
        {
            ColumnFilterDescriptor.Clear();
            DataControl?.RefreshFilter();
        }

        /// <summary>The value this column shows for a row's item (null for a template column).</summary>
        public virtual object GetValueForItem(object item) => null;

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
            => new ContentPresenter { ContentTemplate = CellTemplate, Content = dataItem };

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
            => new ContentPresenter { ContentTemplate = CellTemplate, Content = dataItem };
    }

    /// <summary>A column bound to a member of the row's item through DataMemberBinding.</summary>
    public class GridViewDataColumn : GridViewBoundColumnBase
    {
    }

    public class GridViewBoundColumnBase : GridViewColumn
    {
        public BindingBase DataMemberBinding { get; set; }

        public Type DataType { get; set; }

        public override object GetValueForItem(object item)
        {
            if (item == null || DataMemberBinding is not Binding { Path: { Path: { Length: > 0 } path } }) return item;
            object value = item;
            foreach (var part in path.Split('.'))
            {
                if (value == null) break;
                value = value.GetType().GetProperty(part)?.GetValue(value);
            }
            return value;
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            if (CellTemplate != null || DataMemberBinding == null) return base.GenerateElement(cell, dataItem);
            var text = new TextBlock { Margin = new Thickness(4, 2, 4, 2), VerticalAlignment = VerticalAlignment.Center };
            text.SetBinding(TextBlock.TextProperty, Format(DataMemberBinding, BindingMode.OneWay));
            return text;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            if (CellTemplate != null || DataMemberBinding == null) return base.GenerateEditingElement(cell, dataItem);
            var box = new TextBox();
            box.SetBinding(TextBox.TextProperty, Format(DataMemberBinding, BindingMode.TwoWay));
            return box;
        }

        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            if (editingElement is TextBox box)
            {
                box.Focus();
                box.SelectAll();
            }
            return null;
        }

        BindingBase Format(BindingBase source, BindingMode mode)
        {
            if (source is not Binding b) return source;
            return new Binding
            {
                Path = b.Path,
                Converter = b.Converter,
                ConverterParameter = b.ConverterParameter,
                StringFormat = b.StringFormat,
                Mode = IsReadOnly && mode == BindingMode.TwoWay ? BindingMode.OneWay : (b.Mode == BindingMode.Default ? mode : b.Mode),
                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus,
            };
        }
    }

    /// <summary>The filters set on one column: two conditions and/or a list of allowed values.</summary>
    public class ColumnFilterDescriptor : IColumnFilterDescriptor
    {
        readonly GridViewColumn _column;

        public ColumnFilterDescriptor(GridViewColumn column) => _column = column;

        public IFieldFilterDescriptor FieldFilter { get; } = new FieldFilterDescriptor();
        public IDistinctValuesFilterDescriptor DistinctFilter { get; } = new DistinctValuesFilterDescriptor();
        public bool IsActive => FieldFilter.IsActive || DistinctFilter.IsActive;

        public void Clear()
        {
            FieldFilter.Clear();
            DistinctFilter.Clear();
        }

        public bool SatisfiesFilter(object item)
        {
            if (!IsActive) return true;
            var value = _column.GetValueForItem(item);
            return FieldFilter.SatisfiesFilter(value) && DistinctFilter.SatisfiesFilter(value);
        }
    }

    /// <summary>The grid's columns by position or by UniqueName.</summary>
    public class GridViewColumnCollection : ObservableCollection<GridViewColumn>
    {
        public GridViewColumn this[string uniqueName] => this.FirstOrDefault(c => c.UniqueName == uniqueName);
    }

    public class SelectionChangeEventArgs : RadRoutedEventArgs
    {
        public SelectionChangeEventArgs(IList<object> removedItems, IList<object> addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList<object> AddedItems { get; }
        public IList<object> RemovedItems { get; }
    }

    /// <summary>
    /// The grid. Columns hold GridViewColumns (kept in step with the DataGrid's own columns); rows are shown
    /// when FilterDescriptors and every column filter accept their item.
    /// </summary>
    public class RadGridView : DataGrid
    {
        static readonly ControlTemplate RowTemplate = (ControlTemplate)XamlReader.Parse(
            "<ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' " +
            "xmlns:p='clr-namespace:System.Windows.Controls.Primitives;assembly=PresentationFramework' " +
            "xmlns:g='clr-namespace:Telerik.Windows.Controls.GridView;assembly=Telerik.Windows.Controls' TargetType='g:GridViewRow'>" +
            "<Border Background='{TemplateBinding Background}' BorderBrush='{TemplateBinding BorderBrush}' BorderThickness='{TemplateBinding BorderThickness}' SnapsToDevicePixels='True'>" +
            "<p:SelectiveScrollingGrid><p:SelectiveScrollingGrid.ColumnDefinitions><ColumnDefinition Width='Auto'/><ColumnDefinition Width='*'/></p:SelectiveScrollingGrid.ColumnDefinitions>" +
            "<p:SelectiveScrollingGrid.RowDefinitions><RowDefinition Height='*'/><RowDefinition Height='Auto'/></p:SelectiveScrollingGrid.RowDefinitions>" +
            "<g:GridViewCellsPresenter Grid.Column='1' ItemsPanel='{TemplateBinding ItemsPanel}' SnapsToDevicePixels='{TemplateBinding SnapsToDevicePixels}'/>" +
            "<p:DataGridDetailsPresenter Grid.Column='1' Grid.Row='1' Visibility='{TemplateBinding DetailsVisibility}'/>" +
            "<p:DataGridRowHeader Grid.RowSpan='2' p:SelectiveScrollingGrid.SelectiveScrollingOrientation='Vertical'/>" +
            "</p:SelectiveScrollingGrid></Border></ControlTemplate>");

        bool _syncingColumns;

        public RadGridView()
        {
            AutoGenerateColumns = true;
            CanUserAddRows = false;
            Columns.CollectionChanged += OnColumnsChanged;
            FilterDescriptors.CollectionChanged += (_, _) => RefreshFilter();
            base.SelectedCellsChanged += (_, e) => SelectedCellsChanged?.Invoke(this, new GridViewSelectedCellsChangedEventArgs(
                e.AddedCells.Select(c => new GridViewCellInfo(c.Item, c.Column as GridViewColumn)).ToList(),
                e.RemovedCells.Select(c => new GridViewCellInfo(c.Item, c.Column as GridViewColumn)).ToList()));
            base.SelectionChanged += (_, e) =>
            {
                if (e.OriginalSource == this)
                    SelectionChanged?.Invoke(this, new SelectionChangeEventArgs(e.RemovedItems.Cast<object>().ToList(), e.AddedItems.Cast<object>().ToList()));
            };
        }

        /// <summary>The grid's columns (all GridViewColumns).</summary>
        public new GridViewColumnCollection Columns { get; } = new();

        public CompositeFilterDescriptorCollection FilterDescriptors { get; } = new();

        /// <summary>The selected cells as item + grid column.</summary>
        public new IList<GridViewCellInfo> SelectedCells => base.SelectedCells.Select(c => new GridViewCellInfo(c.Item, c.Column as GridViewColumn)).ToList();

        /// <summary>
        /// Stored only: this stub draws no grouping panel whatever the value, while Telerik's
        /// RadGridView shows its group panel above the rows when this is true, which is its
        /// default.
        /// </summary>
        public bool ShowGroupPanel { get; set; }

        public new event EventHandler<GridViewSelectedCellsChangedEventArgs> SelectedCellsChanged;
        public new event EventHandler<SelectionChangeEventArgs> SelectionChanged;
        public event EventHandler<GridViewFilteringEventArgs> Filtering;
        public event EventHandler<GridViewFilteredEventArgs> Filtered;
        public event EventHandler<GridViewDistinctValuesLoadingEventArgs> DistinctValuesLoading;

        void OnColumnsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_syncingColumns) return;
            _syncingColumns = true;
            try
            {
                base.Columns.Clear();
                foreach (var c in Columns) base.Columns.Add(c);
            }
            finally
            {
                _syncingColumns = false;
            }
            RefreshFilter();
        }

        protected override void OnAutoGeneratingColumn(DataGridAutoGeneratingColumnEventArgs e)
        {
            base.OnAutoGeneratingColumn(e);
            if (e.Cancel) return;
            // Generated columns become data columns bound to the property, so they filter like declared ones.
            e.Column = new GridViewDataColumn
            {
                Header = e.Column.Header,
                UniqueName = e.PropertyName,
                DataMemberBinding = new Binding(e.PropertyName),
                IsReadOnly = e.Column.IsReadOnly,
                SortMemberPath = e.PropertyName,
            };
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            if (AutoGenerateColumns) Dispatcher.BeginInvoke(new Action(SyncGeneratedColumns), System.Windows.Threading.DispatcherPriority.Loaded);
            RefreshFilter();
        }

        void SyncGeneratedColumns()
        {
            if (_syncingColumns) return;
            _syncingColumns = true;
            try
            {
                // The grid's own column list is the truth after generation: mirror it in order.
                var current = base.Columns.OfType<GridViewColumn>().ToList();
                if (!current.SequenceEqual(Columns))
                {
                    Columns.Clear();
                    foreach (var c in current) Columns.Add(c);
                }
            }
            finally
            {
                _syncingColumns = false;
            }
        }

        /// <summary>Applies FilterDescriptors and the column filters to the rows again.</summary>
        public void RefreshFilter()
        {
            var filtering = new GridViewFilteringEventArgs(null);
            Filtering?.Invoke(this, filtering);
            if (filtering.Cancel) return;
            var columnFilters = Columns.Where(c => c.ColumnFilterDescriptor.IsActive).ToList();
            if (FilterDescriptors.Count == 0 && columnFilters.Count == 0)
                Items.Filter = null;
            else
                Items.Filter = item => FilterDescriptors.SatisfiesFilter(item) && columnFilters.All(c => c.ColumnFilterDescriptor.SatisfiesFilter(item));
            Filtered?.Invoke(this, new GridViewFilteredEventArgs());
        }

        /// <summary>The distinct values the column shows over the grid's items, at most maxValueCount of them.</summary>
        public IEnumerable GetDistinctValues(GridViewColumn column, bool isSort, int? maxValueCount = null)
        {
            var values = (ItemsSource ?? Items).Cast<object>().Select(column.GetValueForItem).Distinct();
            if (isSort) values = values.OrderBy(v => v as IComparable ?? Convert.ToString(v, CultureInfo.CurrentCulture));
            if (maxValueCount.HasValue) values = values.Take(maxValueCount.Value);
            return values.ToList();
        }

        /// <summary>Raised by a filtering UI before it shows a column's distinct values.</summary>
        protected internal IEnumerable OnDistinctValuesLoading(GridViewColumn column)
        {
            var e = new GridViewDistinctValuesLoadingEventArgs(column, GetDistinctValues(column, true));
            DistinctValuesLoading?.Invoke(this, e);
            return e.ItemsSource;
        }

        public void ScrollIntoViewAsync(object item, Action<FrameworkElement> scrollFinishedCallback)
        {
            ScrollIntoView(item);
            Dispatcher.BeginInvoke(new Action(() => scrollFinishedCallback?.Invoke(ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement)),
                System.Windows.Threading.DispatcherPriority.Background);
        }

        protected override void OnBeginningEdit(DataGridBeginningEditEventArgs e)
        {
            if (e.Column?.GetCellContent(e.Row)?.Parent is GridViewCell { IsReadOnly: true }) e.Cancel = true;
            base.OnBeginningEdit(e);
        }

        protected override DependencyObject GetContainerForItemOverride() => new GridViewRow { Template = RowTemplate };

        protected override bool IsItemItsOwnContainerOverride(object item) => item is GridViewRow;
    }
}

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>A funnel toggle; its popup shows DropDownContent (a column's filtering UI) while IsDropDownOpen.</summary>
    public class FilteringDropDown : Control
    {
        public static readonly DependencyProperty IsDropDownOpenProperty =
            DependencyProperty.Register(nameof(IsDropDownOpen), typeof(bool), typeof(FilteringDropDown), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty DropDownContentProperty =
            DependencyProperty.Register(nameof(DropDownContent), typeof(object), typeof(FilteringDropDown));

        public FilteringDropDown()
        {
            var toggle = new FrameworkElementFactory(typeof(ToggleButton));
            toggle.SetValue(ContentControl.ContentProperty, "\u25BD");
            toggle.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(IsDropDownOpen)) { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay });
            var popup = new FrameworkElementFactory(typeof(Popup));
            popup.SetValue(Popup.StaysOpenProperty, false);
            popup.SetValue(Popup.PlacementProperty, PlacementMode.Bottom);
            popup.SetBinding(Popup.IsOpenProperty, new Binding(nameof(IsDropDownOpen)) { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay });
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(DropDownContent)) { RelativeSource = RelativeSource.TemplatedParent });
            popup.AppendChild(content);
            var panel = new FrameworkElementFactory(typeof(Grid));
            panel.AppendChild(toggle);
            panel.AppendChild(popup);
            Template = new ControlTemplate(typeof(FilteringDropDown)) { VisualTree = panel };
        }

        public bool IsDropDownOpen
        {
            get => (bool)GetValue(IsDropDownOpenProperty);
            set => SetValue(IsDropDownOpenProperty, value);
        }

        public object DropDownContent
        {
            get => GetValue(DropDownContentProperty);
            set => SetValue(DropDownContentProperty, value);
        }
    }

    public class GridViewRow : DataGridRow
    {
    }

    public class GridViewCell : DataGridCell
    {
        public static new readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(GridViewCell), new PropertyMetadata(false));

        /// <summary>When set (e.g. by a cell style), the cell cannot be edited.</summary>
        public new bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty) || base.IsReadOnly;
            set => SetValue(IsReadOnlyProperty, value);
        }

        public GridViewColumn GridViewColumn => Column as GridViewColumn;
        public object Value => GridViewColumn?.GetValueForItem(DataContext);
    }

    /// <summary>The cells of a GridViewRow: GridViewCell containers.</summary>
    public class GridViewCellsPresenter : DataGridCellsPresenter
    {
        protected override DependencyObject GetContainerForItemOverride() => new GridViewCell();
        protected override bool IsItemItsOwnContainerOverride(object item) => item is GridViewCell;
    }

    public class GridViewCellInfo
    {
        public GridViewCellInfo(object item, GridViewColumn column)
        {
            Item = item;
            Column = column;
        }

        public object Item { get; }
        public GridViewColumn Column { get; }
    }

    public class GridViewSelectedCellsChangedEventArgs : EventArgs
    {
        public GridViewSelectedCellsChangedEventArgs(IList<GridViewCellInfo> addedCells, IList<GridViewCellInfo> removedCells)
        {
            AddedCells = addedCells;
            RemovedCells = removedCells;
        }

        public IList<GridViewCellInfo> AddedCells { get; }
        public IList<GridViewCellInfo> RemovedCells { get; }
    }

    public class GridViewFilteringEventArgs : CancelEventArgs
    {
        public GridViewFilteringEventArgs(GridViewColumn column) => Column = column;
        public GridViewColumn Column { get; }
        public IColumnFilterDescriptor ColumnFilterDescriptor => Column?.ColumnFilterDescriptor;
    }

    public class GridViewFilteredEventArgs : EventArgs { }

    public class GridViewDistinctValuesLoadingEventArgs : EventArgs
    {
        public GridViewDistinctValuesLoadingEventArgs(GridViewColumn column, IEnumerable itemsSource)
        {
            Column = column;
            ItemsSource = itemsSource;
        }

        public GridViewColumn Column { get; }
        public IEnumerable ItemsSource { get; set; }
    }

    /// <summary>A custom filtering UI for a column.</summary>
    public interface IFilteringControl
    {
        void Prepare(GridViewColumn column);
        bool IsActive { get; set; }
    }
}
