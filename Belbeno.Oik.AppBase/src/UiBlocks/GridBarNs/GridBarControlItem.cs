/*
 * A list-box item for a grid bar that also acts as a command source. Pressing and then releasing
 * the left button on the item runs Command through JoCommandHelpers. A weak subscription to the
 * command's CanExecuteChanged keeps _canClick up to date and re-coerces IsEnabled. IsEnabledCore
 * uses that value only when UseCommand4Enabled is true. The design-mode and alignment flags are
 * plain dependency properties, except that changes to IsDesignModeInternal are copied into
 * IsDesignMode.
 */
using AppBaseNs.Interfaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AppBaseNs.Interfaces;
using Serilog.Events;
using Tin.Core.Commands;
using Belbeno.Oik.Utils;

namespace AppBaseNs.UiBlocks.GridBarNs {

    #region class GridBarControlItem

    public class GridBarControlItem : ListBoxItem, ICommandSource {

        #region [ IsDesignModeInternal property - static ]

        /// <summary>
        /// Internal flag whose change callback copies the new value into IsDesignMode; setting
        /// IsDesignMode directly does not write back here.
        /// </summary>
        internal static readonly DependencyProperty IsDesignModeInternalProperty = DependencyProperty.Register(
            "IsDesignModeInternal",
            typeof(bool), typeof(GridBarControlItem),
            new PropertyMetadata(BooleanBoxes.FalseBox, OnIsDesignModeInternalChanged)
        );

        #endregion

        #region [ IsDesignMode property - static ]

        public static readonly DependencyProperty IsDesignModeProperty = DependencyProperty.Register(
            nameof(IsDesignMode),
            typeof(bool), typeof(GridBarControlItem),
            new PropertyMetadata(BooleanBoxes.FalseBox)
        );

        #endregion

        #region [ IsDesignItem property - static ]

        public static readonly DependencyProperty IsDesignItemProperty = DependencyProperty.Register(
            nameof(IsDesignItem),
            typeof(bool), typeof(GridBarControlItem),
            new PropertyMetadata(BooleanBoxes.FalseBox)
        );

        #endregion

        #region [ IsFarAlign property - static ]

        public static readonly DependencyProperty IsFarAlignProperty = DependencyProperty.Register(
            nameof(IsFarAlign),
            typeof(bool), typeof(GridBarControlItem),
            new PropertyMetadata(BooleanBoxes.FalseBox)
        );

        #endregion

        #region [ RemoveCommand property ]

        /// <summary>
        /// Stored only; nothing in this class executes RemoveCommand.
        /// </summary>
        public static readonly DependencyProperty RemoveCommandProperty = DependencyProperty.Register(
            nameof(RemoveCommand),
            typeof(ICommand), typeof(GridBarControlItem),
            new PropertyMetadata(propertyChangedCallback: null)
        );
        public ICommand RemoveCommand {
            get { return (ICommand)GetValue(RemoveCommandProperty);
            }
            set { SetValue(RemoveCommandProperty, value);
            }
        }

        #endregion

        #region [ private members ]

        /// <summary>
        /// Set on left-button press and cleared on release, so a click fires only when the press
        /// began on this item; a release after a press elsewhere does nothing.
        /// </summary>
        private bool _inClickDetection;

        #endregion

        #region [ static ctor ]

        /// <summary>
        /// Makes WPF look up a default style keyed by GridBarControlItem instead of inheriting
        /// ListBoxItem's style.
        /// </summary>
        static GridBarControlItem() {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(GridBarControlItem),
                new FrameworkPropertyMetadata(typeof(GridBarControlItem))
            );
        }

        private static void OnIsDesignModeInternalChanged(DependencyObject target, DependencyPropertyChangedEventArgs args) {
            // The values arrive boxed, so this compares object references; the null check below
            // guards the unboxing cast.
            if (args.OldValue == args.NewValue) {
                return;
            }
            if (args.NewValue != null) {
                if (target is GridBarControlItem control) {
                    control.SetValue(IsDesignModeProperty, (bool)args.NewValue);
                }
            }
        }

        #endregion

        #region [ IsDesignMode property ]

        public bool IsDesignMode {
            get { return (bool)GetValue(IsDesignModeProperty); }
            set { SetValue(IsDesignModeProperty, value);
            }
        }

        #endregion

        #region [ IsDesignItem property ]

        public bool IsDesignItem {
            get { return (bool)GetValue(IsDesignItemProperty); }
            set { SetValue(IsDesignItemProperty, value);
            }
        }

        #endregion

        #region [ IsFarAlign property ]

        public bool IsFarAlign {
            get { return (bool)GetValue(IsFarAlignProperty); }
            set { SetValue(IsFarAlignProperty, value);
            }
        }

        #endregion

        #region [ IsEnabledCore property ]

        /// <summary>
        /// Example: the parent is enabled, UseCommand4Enabled is true and the command's CanExecute
        /// returns false, so this returns false and the item is disabled. With UseCommand4Enabled
        /// false, the command is ignored.
        /// </summary>
        protected override bool IsEnabledCore {
            get {
                if (!base.IsEnabledCore) {
                    return false;
                }
                if (!UseCommand4Enabled) {
                    return true;
                }
                return _canClick;
            }
        }

        #endregion

        #region [ click handling ]
        /// <summary>
        /// The base handler is not called, so ListBoxItem's own press handling does not run; the
        /// press only marks the start of a click.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
            _inClickDetection = true;
            JoLog.Write(LogEventLevel.Information, 11, 10, () => "BarItem OnMouseLeftButtonDown() x");
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e) {
            JoLog.Write(LogEventLevel.Information, 11, 10, () => "BarItem OnMouseLeftButtonUp()");
            base.OnMouseLeftButtonUp(e);
            if (!_inClickDetection) {
                return;
            }
            // Cleared before OnClick, so an exception thrown by the command still leaves the flag
            // reset for the next press.
            _inClickDetection = false;
            OnClick();
        }

        /// <summary>
        /// Virtual so derived items can replace what a click does.
        /// </summary>
        protected virtual void OnClick() {
            JoLog.Write(LogEventLevel.Information, 11, 10, () => "BarItem OnClick()");
            JoCommandHelpers.ExecuteCommandSource(this);
        }

        #endregion

        #region [ force use command for checking enabled state - UseCommand4Enabled ]

        /// <summary>
        /// Changing this coerces IsEnabled at once, so IsEnabledCore re-evaluates with the new
        /// setting.
        /// </summary>
        public static readonly DependencyProperty UseCommand4EnabledProperty = DependencyProperty.Register(
            nameof(UseCommand4Enabled),
            typeof(bool), typeof(GridBarControlItem),
            new UIPropertyMetadata(BooleanBoxes.FalseBox, (d, e) => ((GridBarControlItem)d).CoerceValue(IsEnabledProperty))
        );
        public bool UseCommand4Enabled {
            get { return (bool)GetValue(UseCommand4EnabledProperty);
            }
            set { SetValue(UseCommand4EnabledProperty, value);
            }
        }

        #endregion

        #region [ Command ]

        /// <summary>
        /// The change callback moves the CanExecuteChanged subscription from the old command to the
        /// new one.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            nameof(Command),
            typeof(ICommand), typeof(GridBarControlItem),
            new FrameworkPropertyMetadata((ICommand)null, OnCommandChanged)
        );

        public ICommand Command {
            get { return (ICommand)GetValue(CommandProperty);
            }
            set { SetValue(CommandProperty, value);
            }
        }

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
            nameof(CommandParameter),
            typeof(object), typeof(GridBarControlItem),
            new FrameworkPropertyMetadata((object)null)
        );

        public object CommandParameter {
            get { return GetValue(CommandParameterProperty);
            }
            set { SetValue(CommandParameterProperty, value);
            }
        }

        public static readonly DependencyProperty CommandTargetProperty = DependencyProperty.Register(
            nameof(CommandTarget),
            typeof(IInputElement), typeof(GridBarControlItem),
            new FrameworkPropertyMetadata((IInputElement)null)
        );

        public IInputElement CommandTarget {
            get { return (IInputElement)GetValue(CommandTargetProperty);
            }
            set { SetValue(CommandTargetProperty, value);
            }
        }
        #endregion

        #region [ command hooking ]

        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ((GridBarControlItem)d).OnCommandChanged((ICommand)e.OldValue, (ICommand)e.NewValue);
        }

        /// <summary>
        /// The old command is unhooked first so it no longer toggles this item, then the state is
        /// recomputed for the new command, including when it is null.
        /// </summary>
        private void OnCommandChanged(ICommand oldCommand, ICommand newCommand) {
            if (oldCommand != null) {
                UnhookCommand(oldCommand);
            }
            if (newCommand != null) {
                HookCommand(newCommand);
            }
            UpdateCanClick();
        }

        /// <summary>
        /// The WPF weak event manager does not let the command keep this item alive.
        /// </summary>
        private void HookCommand(ICommand command) {
            CanExecuteChangedEventManager.AddHandler(command, OnCanClickChanged);
        }

        private void UnhookCommand(ICommand command) {
            CanExecuteChangedEventManager.RemoveHandler(command, OnCanClickChanged);
        }

        private void OnCanClickChanged(object sender, EventArgs e) {
            UpdateCanClick();
        }

        private void UpdateCanClick() {
            // With no command the item is clickable; otherwise the helper's CanExecute result
            // decides.
            CanClick = Command == null || JoCommandHelpers.CanExecuteCommandSource(this);
        }

        /// <summary>
        /// Starts true so the item is enabled before any command is assigned.
        /// </summary>
        private bool _canClick = true;
        private bool CanClick {
            set {
                // Skips coercion when the value is unchanged.
                if (Equals(value, _canClick)) {
                    return;
                }
                _canClick = value;
                CoerceValue(IsEnabledProperty);
            }
        }
        #endregion
    }
    #endregion
}
