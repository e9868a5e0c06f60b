// Stand-in for Telerik UI for WPF, Telerik.Windows.Data: the filter descriptors a RadGridView filters
// its rows with (a row is shown when every descriptor in FilterDescriptors accepts it).
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq.Expressions;

namespace Telerik.Windows.Data
{
    public enum FilterOperator
    {
        IsLessThan, IsLessThanOrEqualTo, IsEqualTo, IsNotEqualTo, IsGreaterThanOrEqualTo, IsGreaterThan,
        StartsWith, EndsWith, Contains, DoesNotContain, IsContainedIn, IsNotContainedIn,
        IsNull, IsNotNull, IsEmpty, IsNotEmpty,
    }

    public enum FilterCompositionLogicalOperator { And, Or }

    public interface IFilterDescriptor
    {
        bool SatisfiesFilter(object item);
    }

    public abstract class FilterDescriptorBase : IFilterDescriptor
    {
        public abstract bool SatisfiesFilter(object item);
    }

    /// <summary>A filter over the rows' items given as a predicate.</summary>
    public class FilterDescriptor<T> : FilterDescriptorBase
    {
        Expression<Func<T, bool>> _expression;
        Func<T, bool> _compiled;

        public Expression<Func<T, bool>> FilteringExpression
        {
            get => _expression;
            set
            {
                _expression = value;
                _compiled = value?.Compile();
            }
        }

        public override bool SatisfiesFilter(object item) => _compiled == null || (item is T t && _compiled(t));
    }

    /// <summary>A filter comparing one property of the row's item (Member) with Value.</summary>
    public class FilterDescriptor : OperatorValueFilterDescriptorBase
    {
        public FilterDescriptor() { }

        public FilterDescriptor(string member, FilterOperator filterOperator, object filterValue)
        {
            Member = member;
            Operator = filterOperator;
            Value = filterValue;
        }

        public string Member { get; set; }

        public override bool SatisfiesFilter(object item)
        {
            if (string.IsNullOrEmpty(Member) || item == null) return base.SatisfiesFilter(item);
            object value = item;
            foreach (var part in Member.Split('.'))
            {
                if (value == null) break;
                value = value.GetType().GetProperty(part)?.GetValue(value);
            }
            return Compare(value);
        }
    }

    /// <summary>A condition "operator value"; IsActive when a value is set or the operator takes none.</summary>
    public class OperatorValueFilterDescriptorBase : FilterDescriptorBase
    {
        public static readonly object UnsetValue = new();

        public FilterOperator Operator { get; set; } = FilterOperator.IsEqualTo;
        public object Value { get; set; } = UnsetValue;
        public bool IsCaseSensitive { get; set; }

        public bool IsActive => Value != UnsetValue || Operator is FilterOperator.IsNull or FilterOperator.IsNotNull or FilterOperator.IsEmpty or FilterOperator.IsNotEmpty;

        public void Clear()
        {
            Operator = FilterOperator.IsEqualTo;
            Value = UnsetValue;
        }

        public override bool SatisfiesFilter(object item) => Compare(item);

        protected bool Compare(object value)
        {
            if (!IsActive) return true;
            var comparison = IsCaseSensitive ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase;
            var text = Convert.ToString(value, CultureInfo.CurrentCulture) ?? "";
            var pattern = Convert.ToString(Value == UnsetValue ? null : Value, CultureInfo.CurrentCulture) ?? "";
            int Order()
            {
                if (value is IComparable c && Value != UnsetValue && Value != null)
                {
                    try { return c.CompareTo(Convert.ChangeType(Value, value.GetType(), CultureInfo.CurrentCulture)); }
                    catch (Exception) { }
                }
                return string.Compare(text, pattern, comparison);
            }
            return Operator switch
            {
                FilterOperator.IsNull => value == null,
                FilterOperator.IsNotNull => value != null,
                FilterOperator.IsEmpty => text.Length == 0,
                FilterOperator.IsNotEmpty => text.Length != 0,
                FilterOperator.IsEqualTo => Order() == 0,
                FilterOperator.IsNotEqualTo => Order() != 0,
                FilterOperator.IsLessThan => Order() < 0,
                FilterOperator.IsLessThanOrEqualTo => Order() <= 0,
                FilterOperator.IsGreaterThan => Order() > 0,
                FilterOperator.IsGreaterThanOrEqualTo => Order() >= 0,
                FilterOperator.StartsWith => text.StartsWith(pattern, comparison),
                FilterOperator.EndsWith => text.EndsWith(pattern, comparison),
                FilterOperator.Contains => text.Contains(pattern, comparison),
                FilterOperator.DoesNotContain => !text.Contains(pattern, comparison),
                FilterOperator.IsContainedIn => pattern.Contains(text, comparison),
                FilterOperator.IsNotContainedIn => !pattern.Contains(text, comparison),
                _ => true,
            };
        }
    }

    /// <summary>Two conditions on a column's value, joined by LogicalOperator.</summary>
    public interface IFieldFilterDescriptor : IFilterDescriptor
    {
        OperatorValueFilterDescriptorBase Filter1 { get; }
        OperatorValueFilterDescriptorBase Filter2 { get; }
        FilterCompositionLogicalOperator LogicalOperator { get; set; }
        bool IsActive { get; }
        void Clear();
    }

    /// <summary>The column's value must be one of DistinctValues.</summary>
    public interface IDistinctValuesFilterDescriptor : IFilterDescriptor
    {
        ObservableCollection<object> DistinctValues { get; }
        bool IsActive { get; }
        void Clear();
    }

    public interface IColumnFilterDescriptor : IFilterDescriptor
    {
        IFieldFilterDescriptor FieldFilter { get; }
        IDistinctValuesFilterDescriptor DistinctFilter { get; }
        bool IsActive { get; }
        void Clear();
    }

    public class FieldFilterDescriptor : IFieldFilterDescriptor
    {
        public OperatorValueFilterDescriptorBase Filter1 { get; } = new();
        public OperatorValueFilterDescriptorBase Filter2 { get; } = new();
        public FilterCompositionLogicalOperator LogicalOperator { get; set; }
        public bool IsActive => Filter1.IsActive || Filter2.IsActive;

        public void Clear()
        {
            Filter1.Clear();
            Filter2.Clear();
            LogicalOperator = FilterCompositionLogicalOperator.And;
        }

        public bool SatisfiesFilter(object value)
        {
            if (!Filter1.IsActive) return Filter2.SatisfiesFilter(value);
            if (!Filter2.IsActive) return Filter1.SatisfiesFilter(value);
            return LogicalOperator == FilterCompositionLogicalOperator.And
                ? Filter1.SatisfiesFilter(value) && Filter2.SatisfiesFilter(value)
                : Filter1.SatisfiesFilter(value) || Filter2.SatisfiesFilter(value);
        }
    }

    public class DistinctValuesFilterDescriptor : IDistinctValuesFilterDescriptor
    {
        public ObservableCollection<object> DistinctValues { get; } = new();
        public bool IsActive => DistinctValues.Count > 0;
        public void Clear() => DistinctValues.Clear();
        public bool SatisfiesFilter(object value) => !IsActive || DistinctValues.Any(v => Equals(v, value) || Equals(Convert.ToString(v), Convert.ToString(value)));
    }

    /// <summary>The grid's filters; while notifications are suspended, changes are reported once on resume.</summary>
    public class CompositeFilterDescriptorCollection : ObservableCollection<IFilterDescriptor>
    {
        int _suspended;
        bool _changedWhileSuspended;

        public FilterCompositionLogicalOperator LogicalOperator { get; set; }

        public void SuspendNotifications() => _suspended++;

        public void ResumeNotifications()
        {
            if (_suspended > 0 && --_suspended == 0 && _changedWhileSuspended)
            {
                _changedWhileSuspended = false;
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_suspended > 0)
            {
                _changedWhileSuspended = true;
                return;
            }
            base.OnCollectionChanged(e);
        }

        public bool SatisfiesFilter(object item) => Count == 0 || (LogicalOperator == FilterCompositionLogicalOperator.And
            ? this.All(d => d.SatisfiesFilter(item))
            : this.Any(d => d.SatisfiesFilter(item)));
    }
}
