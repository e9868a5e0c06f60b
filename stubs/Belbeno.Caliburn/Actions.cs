// Stand-in for Caliburn.Micro's WPF actions (in the maker's Belbeno.Caliburn): the Action and
// Message attached properties, Parser, ActionMessage, Parameter, ActionExecutionContext,
// MessageBinder and the {cal:Message ...} markup extension. A message such as
// "[Event Click] = [Action Save($source)]" or just "Save" calls that method on the target (the
// Action.Target, else the data context).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using Microsoft.Xaml.Behaviors;
using TriggerBase = Microsoft.Xaml.Behaviors.TriggerBase;
using TriggerAction = Microsoft.Xaml.Behaviors.TriggerAction;

namespace Caliburn.Micro
{
    public static class Action
    {
        public static readonly DependencyProperty TargetProperty = DependencyProperty.RegisterAttached(
            "Target", typeof(object), typeof(Action), new PropertyMetadata(null, OnTargetChanged));

        public static readonly DependencyProperty TargetWithoutContextProperty = DependencyProperty.RegisterAttached(
            "TargetWithoutContext", typeof(object), typeof(Action), new PropertyMetadata(null));

        public static object GetTarget(DependencyObject d) => d.GetValue(TargetProperty);
        public static object GetTargetWithoutContext(DependencyObject d) => d.GetValue(TargetWithoutContextProperty);
        public static void SetTargetWithoutContext(DependencyObject d, object target) => d.SetValue(TargetWithoutContextProperty, target);

        private static void OnTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The data context is set only while it is still null, and the value is used as given.
            // Caliburn.Micro instead sets the element's DataContext to the target each time
            // Action.Target changes, and it first resolves a string value as an IoC container key.
            if (e.NewValue != null && d is FrameworkElement fe && fe.DataContext == null)
            {
                fe.DataContext = e.NewValue;
            }
        }

        /// <summary>
        /// The object whose method a message on this element calls: the nearest Action target, up
        /// from the element, that has the method; else the element's data context when it has it.
        /// </summary>
        internal static object FindTarget(DependencyObject source, string methodName, int parameterCount, out MethodInfo method)
        {
            for (var current = source; current != null; current = GetParent(current))
            {
                var target = GetTarget(current) ?? GetTargetWithoutContext(current);
                if (target != null && (method = FindMethod(target, methodName, parameterCount)) != null) return target;
            }

            var dataContext = (source as FrameworkElement)?.DataContext ?? (source as FrameworkContentElement)?.DataContext;
            method = dataContext == null ? null : FindMethod(dataContext, methodName, parameterCount);
            return method == null ? null : dataContext;
        }

        private static MethodInfo FindMethod(object target, string methodName, int parameterCount) =>
            target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == parameterCount);

        private static DependencyObject GetParent(DependencyObject d)
        {
            if (d is FrameworkElement fe && fe.Parent != null) return fe.Parent;
            try
            {
                return System.Windows.Media.VisualTreeHelper.GetParent(d);
            }
            catch (InvalidOperationException)
            {
                return LogicalTreeHelper.GetParent(d);
            }
        }
    }

    public static class Message
    {
        public static readonly DependencyProperty AttachProperty = DependencyProperty.RegisterAttached(
            "Attach", typeof(string), typeof(Message), new PropertyMetadata(null, OnAttachChanged));

        public static string GetAttach(DependencyObject d) => (string)d.GetValue(AttachProperty);
        public static void SetAttach(DependencyObject d, string value) => d.SetValue(AttachProperty, value);

        private static void OnAttachChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == e.OldValue) return;
            var triggers = Interaction.GetTriggers(d);
            if (e.OldValue != null)
            {
                // This removes every trigger that holds an ActionMessage, including triggers
                // declared apart from Attach. Caliburn.Micro removes only the triggers it parsed
                // from the old text, which it remembers on the element.
                foreach (var old in triggers.Where(t => t.Actions.OfType<ActionMessage>().Any()).ToList()) triggers.Remove(old);
            }
            if (e.NewValue is string text)
            {
                foreach (var trigger in Parser.Parse(d, text)) triggers.Add(trigger);
            }
        }
    }

    public class Parameter : Freezable
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(object), typeof(Parameter));

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        protected override Freezable CreateInstanceCore() => new Parameter();
    }

    public class ActionExecutionContext
    {
        public ActionMessage Message { get; set; }
        public FrameworkElement Source { get; set; }
        public object EventArgs { get; set; }
        public DependencyObject View { get; set; }
        public MethodInfo Method { get; set; }
    }

    /// <summary>Calls a method of the target when its trigger fires.</summary>
    public class ActionMessage : TriggerAction<FrameworkElement>
    {
        public string MethodName { get; set; }

        public List<Parameter> Parameters { get; } = new List<Parameter>();

        protected override void Invoke(object eventArgs)
        {
            var source = AssociatedObject;
            var target = Action.FindTarget(source, MethodName, Parameters.Count, out var method);
            if (target == null)
            {
                throw new InvalidOperationException($"No target found for method {MethodName} with {Parameters.Count} parameter(s).");
            }

            var context = new ActionExecutionContext
            {
                Message = this,
                Source = source,
                EventArgs = eventArgs,
                View = source,
                Method = method,
            };

            var values = MessageBinder.DetermineParameters(context, context.Method.GetParameters());
            // The method's return value is dropped, and no Can guard is consulted. Caliburn.Micro
            // skips the call when the guard is false, and it runs a returned Task, IResult or
            // IEnumerable<IResult> as a coroutine.
            context.Method.Invoke(target, values);
        }
    }

    /// <summary>Gives the values of a message's parameters: $eventArgs (and its properties), $source, $this, $dataContext, or literal values.</summary>
    public static class MessageBinder
    {
        /// <summary>
        /// There is no $executionContext or $view entry here. Caliburn.Micro offers both, for the
        /// execution context itself and for its View.
        /// </summary>
        public static readonly Dictionary<string, Func<ActionExecutionContext, object>> SpecialValues =
            new Dictionary<string, Func<ActionExecutionContext, object>>(StringComparer.OrdinalIgnoreCase)
            {
                { "$eventargs", c => c.EventArgs },
                { "$source", c => c.Source },
                { "$this", c => c.Source },
                { "$dataContext", c => c.Source?.DataContext },
            };

        public static object[] DetermineParameters(ActionExecutionContext context, ParameterInfo[] requiredParameters)
        {
            var values = new object[requiredParameters.Length];
            var given = context.Message.Parameters;
            for (var i = 0; i < requiredParameters.Length; i++)
            {
                var value = i < given.Count ? given[i].Value : null;
                if (value is string text) value = EvaluateParameter(text, context);
                values[i] = CoerceValue(requiredParameters[i].ParameterType, value);
            }
            return values;
        }

        private static object EvaluateParameter(string text, ActionExecutionContext context)
        {
            if (!text.StartsWith("$", StringComparison.Ordinal)) return text;
            var path = text.Split('.');
            if (!SpecialValues.TryGetValue(path[0], out var special)) return text;
            var value = special(context);
            foreach (var member in path.Skip(1))
            {
                value = value?.GetType().GetProperty(member)?.GetValue(value);
            }
            return value;
        }

        public static object CoerceValue(Type destinationType, object providedValue)
        {
            if (providedValue == null)
            {
                return destinationType.IsValueType ? Activator.CreateInstance(destinationType) : null;
            }
            if (destinationType.IsInstanceOfType(providedValue)) return providedValue;

            var underlying = Nullable.GetUnderlyingType(destinationType) ?? destinationType;
            if (underlying.IsEnum && providedValue is string s) return Enum.Parse(underlying, s, true);
            return Convert.ChangeType(providedValue, underlying, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Turns message text into triggers with their ActionMessages.</summary>
    public static class Parser
    {
        private static readonly Regex LongFormat = new Regex(@"^\s*\[\s*(?:Event\s+)?(?<event>[^\]]*?)\s*\]\s*=\s*\[\s*(?:Action\s+)?(?<action>.*?)\s*\]\s*$");

        public static Func<DependencyObject, string, TriggerBase> CreateTrigger = (target, triggerText) =>
        {
            var eventName = triggerText == null ? GetDefaultEventName(target) : triggerText.Replace("Event", string.Empty).Trim();
            return new Microsoft.Xaml.Behaviors.EventTrigger { EventName = eventName };
        };

        public static Func<DependencyObject, string, TriggerAction> InterpretMessageText = (target, text) =>
        {
            var message = new ActionMessage();
            var open = text.IndexOf('(');
            if (open < 0)
            {
                message.MethodName = text.Trim();
                return message;
            }

            message.MethodName = text.Substring(0, open).Trim();
            var inner = text.Substring(open + 1, text.LastIndexOf(')') - open - 1);
            // This splits at every comma, so a quoted literal that contains one becomes two
            // parameters. Caliburn.Micro keeps commas inside quotes or brackets within a single
            // parameter.
            foreach (var part in inner.Split(',').Select(p => p.Trim()).Where(p => p.Length > 0))
            {
                message.Parameters.Add(CreateParameter(target, part));
            }
            return message;
        };

        public static IEnumerable<TriggerBase> Parse(DependencyObject target, string text)
        {
            var triggers = new List<TriggerBase>();
            foreach (var messageText in text.Split(';').Select(m => m.Trim()).Where(m => m.Length > 0))
            {
                var match = LongFormat.Match(messageText);
                var trigger = match.Success ? CreateTrigger(target, match.Groups["event"].Value) : CreateTrigger(target, null);
                var actionText = match.Success ? match.Groups["action"].Value : messageText.Trim('[', ']', ' ');
                if (actionText.StartsWith("Action ", StringComparison.Ordinal)) actionText = actionText.Substring(7);
                trigger.Actions.Add(InterpretMessageText(target, actionText));
                triggers.Add(trigger);
            }
            return triggers;
        }

        public static Parameter CreateParameter(DependencyObject target, string parameterText)
        {
            var text = parameterText.Trim();
            if (text.Length > 1 && (text[0] == '\'' || text[0] == '"') && text[text.Length - 1] == text[0])
            {
                text = text.Substring(1, text.Length - 2);
            }
            // Unquoted text stays a literal string here. Caliburn.Micro binds text such as
            // ElementName or ElementName.Property to that named element's property once the
            // element loads, and keeps only special $ values and numbers as literals.
            return new Parameter { Value = text };
        }

        private static string GetDefaultEventName(DependencyObject target) => ConventionManager.GetElementConvention(target.GetType())?.EventName ?? target switch
        {
            ButtonBase => "Click",
            MenuItem => "Click",
            TextBox => "TextChanged",
            Selector => "SelectionChanged",
            _ => "MouseLeftButtonUp",
        };
    }

    /// <summary>
    /// {cal:Message [Method($source,$eventargs)]}: a command that calls the method of the root
    /// element's data context with those values.
    /// </summary>
    [MarkupExtensionReturnType(typeof(ICommand))]
    public class MessageExtension : MarkupExtension
    {
        public MessageExtension(string message) { Message = message; }

        // The XAML reader splits a message's parameter list at its commas into positional arguments.
        public MessageExtension(string part1, string part2) : this(part1 + "," + part2) { }

        public MessageExtension(string part1, string part2, string part3) : this(part1 + "," + part2 + "," + part3) { }

        public string Message { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var root = (serviceProvider.GetService(typeof(System.Xaml.IRootObjectProvider)) as System.Xaml.IRootObjectProvider)?.RootObject as FrameworkElement;
            return new MessageCommand(root, Message);
        }

        private sealed class MessageCommand : ICommand
        {
            private readonly FrameworkElement _root;
            private readonly string _text;

            public MessageCommand(FrameworkElement root, string text)
            {
                _root = root;
                _text = text.Trim().TrimStart('[').TrimEnd(']');
            }

            public event EventHandler CanExecuteChanged { add { } remove { } }

            public bool CanExecute(object parameter) => true;

            public void Execute(object parameter)
            {
                var message = (ActionMessage)Parser.InterpretMessageText(_root, _text);
                var target = Action.FindTarget(_root, message.MethodName, message.Parameters.Count, out var method);
                if (target == null) return;
                var context = new ActionExecutionContext { Message = message, Source = _root, EventArgs = parameter, View = _root, Method = method };
                var values = MessageBinder.DetermineParameters(context, method.GetParameters());
                method.Invoke(target, values);
            }
        }
    }
}
