/*
 * A list item container for a canvas-hosted widget. It shows design-mode corner or center markers
 * and acts as a command source with its own click detection. The owning CanvasItemsControl binds
 * the internal design-mode and transform properties, and their change callbacks copy the values
 * into the public IsDesignMode and the read-only Transform. UpdateAppearance runs once the
 * template parts are found, again when design mode turns on, and again when the link type changes
 * while in design mode. Command changes hook CanExecuteChanged, and the resulting CanClick state
 * feeds IsEnabledCore when UseCommand4Enabled is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Utils;
using Tin.Core.Commands;


namespace AppBaseNs.ShellServices
{
    public class CanvasItem : ListBoxItem, ICommandSource
    {
        /// <summary>
        /// The parent control binds this one-way to its ItemTransform, and only for items linked to
        /// a document point. Its callback forwards each non-null change into the read-only
        /// Transform.
        /// </summary>
        internal static readonly DependencyProperty TransformInternalProperty =
            DependencyProperty.Register(
                "TransformInternal",
                typeof(Transform),
                typeof(CanvasItem),
                new PropertyMetadata(
                    Transform.Identity,
                    OnTransformInternalChanged
                )
            );

        /// <summary>
        /// The key stays private so only this class can write Transform. Outside code can still
        /// read or bind it through TransformProperty.
        /// </summary>
        private static readonly DependencyPropertyKey TransformPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "Transform",
                typeof(Transform),
                typeof(CanvasItem),
                new PropertyMetadata(
                    Transform.Identity
                )
            );

        public static readonly DependencyProperty TransformProperty =
            TransformPropertyKey.DependencyProperty;

        /// <summary>
        /// The parent binds this one-way to its own IsDesignMode. The callback copies changes into
        /// IsDesignMode, which can also be set directly.
        /// </summary>
        internal static readonly DependencyProperty IsDesignModeInternalProperty =
            DependencyProperty.Register(
                "IsDesignModeInternal",
                typeof(bool),
                typeof(CanvasItem),
                new PropertyMetadata(
                    BooleanBoxes.FalseBox,
                    OnIsDesignModeInternalChanged
                )
            );

        public static readonly DependencyProperty IsDesignModeProperty =
            DependencyProperty.Register(
                "IsDesignMode",
                typeof(bool),
                typeof(CanvasItem),
                new PropertyMetadata(
                    BooleanBoxes.FalseBox,
                    OnIsDesignModeChanged
                )
            );

        public static readonly DependencyProperty LinkTypeProperty =
            DependencyProperty.Register(
                "LinkType",
                typeof(WidgetLinkType),
                typeof(CanvasItem),
                new PropertyMetadata(
                    WidgetLinkType.Undefined,
                    OnLinkTypeChanged
                )
            );

        public static readonly DependencyProperty IsModifiedProperty =
            DependencyProperty.Register(
                "IsModified",
                typeof(bool),
                typeof(CanvasItem),
                new PropertyMetadata(
                    BooleanBoxes.FalseBox
                )
            );

        /// <summary>
        /// Corner markers found in the template. At most one is made visible at a time, chosen by
        /// which Canvas edges anchor the item.
        /// </summary>
        private UIElement _partDesignTopLeftRectangle;
        private UIElement _partDesignTopRightRectangle;
        private UIElement _partDesignBottomLeftRectangle;
        private UIElement _partDesignBottomRightRectangle;
        /// <summary>
        /// Optional center marker. It may stay null without disabling the corner markers.
        /// </summary>
        private UIElement _partDesignCenter;
        /// <summary>
        /// Set only once all four corner parts are found. UpdateAppearance does nothing until then.
        /// </summary>
        private bool _partsGot;
       
        /// <summary>
        /// A left-button press on this item sets this, and the next left-button release consumes
        /// it, so a release alone does not count as a click.
        /// </summary>
        bool _inClickDetection;

        static CanvasItem()
        {
            // Makes the theme style keyed by the CanvasItem type apply instead of the ListBoxItem
            // style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(CanvasItem),
                new FrameworkPropertyMetadata(typeof(CanvasItem))
            );
        }

        internal void SetDefaultStyleKey(object key)
        {
            DefaultStyleKey = key;
        }

        /// <summary>
        /// Restores the default from metadata, which is the CanvasItem type key registered in the
        /// static constructor.
        /// </summary>
        internal void ClearDefaultStyleKey()
        {
            ClearValue(FrameworkElement.DefaultStyleKeyProperty);
        }

        internal CanvasItemsControl ParentControl
        {
            get
            {
                // Null when this item is not a container of a CanvasItemsControl.
                return ItemsControl.ItemsControlFromItemContainer(this) as CanvasItemsControl;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Parts are read in order and the method returns at the first missing corner. That
            // leaves _partsGot false, so the markers are never touched for that template.
            _partDesignTopLeftRectangle = Template.FindName("PART_DesignTopLeft", this) as UIElement;
            if (null == _partDesignTopLeftRectangle) return;

            _partDesignTopRightRectangle = Template.FindName("PART_DesignTopRight", this) as UIElement;
            if (null == _partDesignTopRightRectangle) return;

            _partDesignBottomLeftRectangle = Template.FindName("PART_DesignBottomLeft", this) as UIElement;
            if (null == _partDesignBottomLeftRectangle) return;

            _partDesignBottomRightRectangle = Template.FindName("PART_DesignBottomRight", this) as UIElement;
            if (null == _partDesignBottomRightRectangle) return;
            
            _partDesignCenter = Template.FindName("PART_DesignCenter", this) as UIElement;

            _partsGot = true;
            
            // Applies the current design mode and link type now, because their change callbacks
            // may have run before the parts existed.
            UpdateAppearance();
        }

	    public void UpdateAppearance()
	    {
            if (!_partsGot) return;
            
            // Outside design mode the markers keep whatever visibility they last had.
            if (IsDesignMode)
            {
                if (this.LinkType == WidgetLinkType.ToDocumentPoint)
                {
                    if (_partDesignCenter != null) _partDesignCenter.Visibility = Visibility.Visible;
                    _partDesignTopLeftRectangle.Visibility = Visibility.Collapsed;
                    _partDesignTopRightRectangle.Visibility = Visibility.Collapsed;
                    _partDesignBottomLeftRectangle.Visibility = Visibility.Collapsed;
                    _partDesignBottomRightRectangle.Visibility = Visibility.Collapsed;
                }
                else
                {
                    if (_partDesignCenter != null) _partDesignCenter.Visibility = Visibility.Collapsed;

                    // Only the corner the item is anchored to gets a marker. For example, an item
                    // with only Canvas.Right and Canvas.Bottom set shows only the bottom-right
                    // rectangle.
                    switch (this.GetCanvasCorner())
                    {
                        case Corner.TopLeft:
                            _partDesignTopLeftRectangle.Visibility = Visibility.Visible;
                            _partDesignTopRightRectangle.Visibility = Visibility.Collapsed;
                            _partDesignBottomLeftRectangle.Visibility = Visibility.Collapsed;
                            _partDesignBottomRightRectangle.Visibility = Visibility.Collapsed;
                            break;

                        case Corner.TopRight:
                            _partDesignTopLeftRectangle.Visibility = Visibility.Collapsed;
                            _partDesignTopRightRectangle.Visibility = Visibility.Visible;
                            _partDesignBottomLeftRectangle.Visibility = Visibility.Collapsed;
                            _partDesignBottomRightRectangle.Visibility = Visibility.Collapsed;
                            break;

                        case Corner.BottomLeft:
                            _partDesignTopLeftRectangle.Visibility = Visibility.Collapsed;
                            _partDesignTopRightRectangle.Visibility = Visibility.Collapsed;
                            _partDesignBottomLeftRectangle.Visibility = Visibility.Visible;
                            _partDesignBottomRightRectangle.Visibility = Visibility.Collapsed;
                            break;

                        case Corner.BottomRight:
                            _partDesignTopLeftRectangle.Visibility = Visibility.Collapsed;
                            _partDesignTopRightRectangle.Visibility = Visibility.Collapsed;
                            _partDesignBottomLeftRectangle.Visibility = Visibility.Collapsed;
                            _partDesignBottomRightRectangle.Visibility = Visibility.Visible;
                            break;

                    // GetCanvasCorner returns only the four cases above; this branch hides every
                    // corner.
                    default:
                        _partDesignTopLeftRectangle.Visibility = Visibility.Collapsed;
                        _partDesignTopRightRectangle.Visibility = Visibility.Collapsed;
                        _partDesignBottomLeftRectangle.Visibility = Visibility.Collapsed;
                        _partDesignBottomRightRectangle.Visibility = Visibility.Collapsed;
                        break;
                    }
                }
            }
	    }
		/// <summary>
		/// A side counts as defined when its own coordinate is set or the opposite one is not, so
		/// Left and Top win when both or neither of a pair are set. For example, Left NaN and Right
		/// 20 give isLeftDefined false, which means a right corner.
		/// </summary>
		private Corner GetCanvasCorner()
		{
			bool isLeftDefined = !double.IsNaN(Canvas.GetLeft(this)) || double.IsNaN(Canvas.GetRight(this));
			bool isTopDefined = !double.IsNaN(Canvas.GetTop(this)) || double.IsNaN(Canvas.GetBottom(this));

			if (isLeftDefined)
			{
				return isTopDefined ? Corner.TopLeft : Corner.BottomLeft;
			}
			else
			{
				return isTopDefined ? Corner.TopRight : Corner.BottomRight;
			}
		}

		/// <summary>
		/// Copies the parent-driven value into IsDesignMode, whose own callback then refreshes the
		/// markers.
		/// </summary>
		private static void OnIsDesignModeInternalChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
		{
            if (args.OldValue == args.NewValue) return;
            if (args.NewValue != null) { if (target is CanvasItem itm) itm.SetValue(IsDesignModeProperty, (bool)args.NewValue); }
		}

		private static void OnTransformInternalChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
		{
			if (!(target is CanvasItem canvasItem)) return;
            // A null transform is ignored. Clearing the binding yields the Identity default rather
            // than null, so Transform then returns to Identity.
            if (args.NewValue == null) return;
            if (args.OldValue == args.NewValue) return;

            canvasItem.SetValue(TransformPropertyKey, (Transform)args.NewValue);
		}

        public Transform Transform
        {
            get { 
                
                return (Transform)GetValue(TransformProperty); 
                
            }
        }

        public bool IsDesignMode
        {
            get { return (bool)GetValue(IsDesignModeProperty); }
            set { SetValue(IsDesignModeProperty, value); }
        }

        public WidgetLinkType LinkType
        {
            get { return (WidgetLinkType)GetValue(LinkTypeProperty); }
            set { SetValue(LinkTypeProperty, value); }
        }

        public bool IsModified
        {
            get { return (bool)GetValue(IsModifiedProperty); }
            set { SetValue(IsModifiedProperty, value); }
        }
        
		/// <summary>
		/// The item is enabled when the base rules allow it and, if UseCommand4Enabled is true,
		/// when the cached CanClick state is true. That state is true when there is no command or
		/// the command can currently execute.
		/// </summary>
		protected override bool IsEnabledCore
		{
            get
			{
				if (! base.IsEnabledCore) return false;

				return !this.UseCommand4Enabled ? true : this._canClick;
            }
		}

		private static void OnIsDesignModeChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
		{
            if (args.OldValue == args.NewValue) return; 
            if (!(target is CanvasItem canvasItem)) return;
            // Only a switch into design mode redraws; switching it off leaves the markers as they
            // are.
            if (!(bool)args.NewValue) return;
 
            canvasItem.UpdateAppearance();
        }

		private static void OnLinkTypeChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
		{
            if (!(target is CanvasItem canvasItem)) return; 
			if (!canvasItem.IsDesignMode) return;

			canvasItem.UpdateAppearance();
		}

		/// <summary>
		/// Base is not called, so ListBoxItem's own left-button-down handling does not run here;
		/// only the click flag is armed.
		/// </summary>
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			this._inClickDetection = true;
            JoLog.Write(Serilog.Events.LogEventLevel.Information, 11, 10, () => { return "CanvasItem OnMouseLeftButtonDown() x"; });
		}

		protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			JoLog.Write(Serilog.Events.LogEventLevel.Information, 11, 10, () => { return "CanvasItem OnPreviewMouseLeftButtonDown() x"; });
		}

		protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			JoLog.Write(Serilog.Events.LogEventLevel.Information, 11, 10, () => { return "CanvasItem OnPreviewMouseLeftButtonUp() x"; });
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			JoLog.Write(Serilog.Events.LogEventLevel.Information, 11, 10, () => { return "CanvasItem OnMouseLeftButtonUp()"; });
			// Base handling runs first, and the click follows only if the press started on this
			// item.
			base.OnMouseLeftButtonUp(e);
			if (!this._inClickDetection) return;

			this._inClickDetection = false;
			this.OnClick();
		}

		protected virtual void OnClick()
		{
			JoLog.Write(Serilog.Events.LogEventLevel.Information, 11, 10, () => { return "CanvasItem OnClick()"; });
			// Hands this command source to the helper, which can reach Command, CommandParameter
			// and CommandTarget through the ICommandSource members.
			JoCommandHelpers.ExecuteCommandSource(this);
		}

        /// <summary>
        /// When false, IsEnabledCore ignores the command's CanExecute state. The default is true.
        /// </summary>
        public bool UseCommand4Enabled
        {
            get { return (bool)base.GetValue(UseCommand4EnabledProperty); }
            set { base.SetValue(UseCommand4EnabledProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)base.GetValue(CommandProperty); }
            set { base.SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return base.GetValue(CommandParameterProperty); }
            set { base.SetValue(CommandParameterProperty, value); }
        }

        public IInputElement CommandTarget
        {
            get { return (IInputElement)base.GetValue(CommandTargetProperty); }
            set { base.SetValue(CommandTargetProperty, value); }
        }
        
		/// <summary>
		/// Cached result of UpdateCanClick. It starts true so the item is enabled before any
		/// command is set.
		/// </summary>
		bool _canClick = true;

		bool CanClick
		{
			set
			{
				if (Equals(value, this._canClick)) return;

				this._canClick = value;
				// Makes WPF re-query IsEnabledCore. This happens only on a real change of the
				// cached value.
				this.CoerceValue(IsEnabledProperty);
			}
		}

		public static readonly DependencyProperty UseCommand4EnabledProperty =
			DependencyProperty.Register("UseCommand4Enabled", typeof(bool), typeof(CanvasItem),
				new UIPropertyMetadata(BooleanBoxes.TrueBox));

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(CanvasItem),
                new FrameworkPropertyMetadata((ICommand)null, OnCommandChanged));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(CanvasItem),
                new FrameworkPropertyMetadata((object)null));

        public static readonly DependencyProperty CommandTargetProperty =
            DependencyProperty.Register("CommandTarget", typeof(IInputElement), typeof(CanvasItem),
                new FrameworkPropertyMetadata((IInputElement)null));

        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CanvasItem)d).OnCommandChanged((ICommand)e.OldValue, (ICommand)e.NewValue);
        }

        /// <summary>
        /// Moves the CanExecuteChanged subscription from the old command to the new one, then
        /// recomputes CanClick, so setting a null command enables the item again.
        /// </summary>
        private void OnCommandChanged(ICommand oldCommand, ICommand newCommand)
        {
            if (oldCommand != null)
            {
                UnhookCommand(oldCommand);
            }

            if (newCommand != null)
            {
                HookCommand(newCommand);
            }

            UpdateCanClick();
        }

        private void HookCommand(ICommand command)
        {
            // The weak event manager keeps the command from holding this item alive through the
            // handler.
            CanExecuteChangedEventManager.AddHandler(command, OnCanClickChanged);
        }

        private void UnhookCommand(ICommand command)
        {
            CanExecuteChangedEventManager.RemoveHandler(command, OnCanClickChanged);
        }

        private void OnCanClickChanged(object sender, EventArgs e)
        {
            UpdateCanClick();
        }

        private void UpdateCanClick()
        {
            // A missing command counts as clickable; otherwise the helper's CanExecute answer
            // decides.
            CanClick = Command == null ||
                JoCommandHelpers.CanExecuteCommandSource(this);
        }

    }
}
