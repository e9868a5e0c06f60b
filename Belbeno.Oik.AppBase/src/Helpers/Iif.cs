/*
 * A XAML if-then-else whose read-only Value is recomputed by one shared callback whenever
 * Condition, TrueValue or FalseValue changes. Deriving from Freezable lets it be declared in
 * resources and still take bindings. Value can only be written through the private key, so that
 * callback is its only writer.
 */
using System.Windows;

namespace AppBaseNs.Helpers
{
    /// <summary>
    /// An if-then-else for XAML resources: Value is TrueValue while the bound Condition is true,
    /// else FalseValue.
    /// </summary>
    public class Iif : Freezable
    {
        public static readonly DependencyProperty ConditionProperty = DependencyProperty.Register(
            nameof(Condition), typeof(object), typeof(Iif), new PropertyMetadata(null, OnChanged));

        public static readonly DependencyProperty TrueValueProperty = DependencyProperty.Register(
            nameof(TrueValue), typeof(object), typeof(Iif), new PropertyMetadata(null, OnChanged));

        public static readonly DependencyProperty FalseValueProperty = DependencyProperty.Register(
            nameof(FalseValue), typeof(object), typeof(Iif), new PropertyMetadata(null, OnChanged));

        /// <summary>
        /// Registered read-only, so a binding or XAML setter cannot write Value. It stays null
        /// until one of the three input properties first changes.
        /// </summary>
        private static readonly DependencyPropertyKey ValuePropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(Value), typeof(object), typeof(Iif), new PropertyMetadata(null));

        public static readonly DependencyProperty ValueProperty = ValuePropertyKey.DependencyProperty;

        public object Condition
        {
            get => GetValue(ConditionProperty);
            set => SetValue(ConditionProperty, value);
        }

        public object TrueValue
        {
            get => GetValue(TrueValueProperty);
            set => SetValue(TrueValueProperty, value);
        }

        public object FalseValue
        {
            get => GetValue(FalseValueProperty);
            set => SetValue(FalseValueProperty, value);
        }

        public object Value => GetValue(ValueProperty);

        private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var iif = (Iif)d;
            // The `is true` test matches only a boxed bool true. A string "True", the number 1 or
            // null all select FalseValue.
            iif.SetValue(ValuePropertyKey, iif.Condition is true ? iif.TrueValue : iif.FalseValue);
        }

        /// <summary>
        /// Freezable needs this factory to create the copies it makes when cloning or freezing.
        /// </summary>
        protected override Freezable CreateInstanceCore() => new Iif();
    }
}
