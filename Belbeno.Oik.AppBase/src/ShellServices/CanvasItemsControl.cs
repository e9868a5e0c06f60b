/*
 * A ListBox that hosts widgets as CanvasItem containers. Through one-way bindings it feeds each
 * container its IsDesignMode and, for items linked to a document point, its ItemTransform. The
 * generator prepares and clears containers, and OnItemLinkTypeChanged rebinds a single existing
 * container after its link type changes. OnApplyTemplate invokes a caller-supplied handler once
 * the template is in place.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections.Specialized;
using System.Windows.Media;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Utils;

namespace AppBaseNs.ShellServices
{
   /// <summary>
   /// Tells designers that ItemContainerStyle targets CanvasItem.
   /// </summary>
   [StyleTypedProperty(Property = "ItemContainerStyle", StyleTargetType = typeof(CanvasItem))]
	public class CanvasItemsControl : ListBox
	{
        /// <summary>
        /// Invoked after the base template is applied; when null, nothing extra runs.
        /// </summary>
        public Action OnApplyTemplateHandler { get; set; }
        
        public static readonly DependencyProperty IsDesignModeProperty = DependencyProperty.Register(
			"IsDesignMode",
			typeof(bool),
			typeof(CanvasItemsControl),
			new PropertyMetadata(BooleanBoxes.FalseBox)
		);

        public static readonly DependencyProperty IsDragTargetModeProperty = DependencyProperty.Register(
            "IsDragTargetMode",
            typeof(bool),
            typeof(CanvasItemsControl),
            new PropertyMetadata(BooleanBoxes.FalseBox)
        );

        /// <summary>
        /// Source for TransformInternal on containers whose items link to a document point.
        /// </summary>
        public static readonly DependencyProperty ItemTransformProperty = DependencyProperty.Register(
            "ItemTransform",
            typeof(Transform),
            typeof(CanvasItemsControl),
            new PropertyMetadata(Transform.Identity)
        );

		static CanvasItemsControl()
		{
		}

		public bool IsDesignMode
		{
			get { return (bool)GetValue(IsDesignModeProperty); }
			set { SetValue(IsDesignModeProperty, value); }
		}

        public bool IsDragTargetMode
        {
            get { return (bool)GetValue(IsDragTargetModeProperty); }
            set { SetValue(IsDragTargetModeProperty, value); }
        }

        public Transform ItemTransform
        {
            get { return (Transform)GetValue(ItemTransformProperty); }
            set { SetValue(ItemTransformProperty, value); }
        }

		protected override bool IsItemItsOwnContainerOverride(object item)
		{
            // Items that already are CanvasItem instances are shown directly, without a generated
            // wrapper.
            return item is CanvasItem;
		}

		protected override DependencyObject GetContainerForItemOverride()
		{
			return new CanvasItem();
		}

		protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
		{
			base.PrepareContainerForItemOverride(element, item);

            var containerItem = element as CanvasItem;
			if (null == containerItem) return;

			// One-way, so the item cannot push its design mode back to this control.
			containerItem.SetBinding(
				CanvasItem.IsDesignModeInternalProperty,
				new Binding("IsDesignMode")
				{
					Source = this,
					Mode = BindingMode.OneWay
				}
			);

            // The link type comes from the proxy's Document, or from the item itself when it is an
            // IOverlayDocument. Anything else, or a null result, skips the transform binding.
            if (!((((item as IWidgetProxy)?.Document ?? item as IOverlayDocument)?.LinkType == WidgetLinkType.ToDocumentPoint))) return;

			containerItem.SetBinding(
                CanvasItem.TransformInternalProperty,
				new Binding("ItemTransform")
				{
					Source = this,
					Mode = BindingMode.OneWay
				}
			);
		}

        /// <summary>
        /// Must be called when a proxy's link type changes, because preparation binds the transform
        /// only once. Items without a generated container are skipped.
        /// </summary>
        public void OnItemLinkTypeChanged(IWidgetProxy widgetProxy)
        {
            var containerItem = this.ItemContainerGenerator.ContainerFromItem(widgetProxy) as CanvasItem;
            if (null == containerItem) return;

            var document = widgetProxy.Document;
			BindingOperations.ClearBinding(containerItem, CanvasItem.TransformInternalProperty);

			if (document == null || document.LinkType != WidgetLinkType.ToDocumentPoint) return;
			containerItem.SetBinding(
				CanvasItem.TransformInternalProperty,
				new Binding("ItemTransform")
				{
					Source = this,
					Mode = BindingMode.OneWay
				}
			);
        }

		protected override void ClearContainerForItemOverride(DependencyObject element, object item)
		{
            var containerItem = element as CanvasItem;
			// Removes the design-mode binding so a cleared container stops following this control.
			if (null != containerItem) BindingOperations.ClearBinding(containerItem, CanvasItem.IsDesignModeInternalProperty);

			base.ClearContainerForItemOverride(element, item);
		}

		protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
		{
			base.OnItemsChanged(e);
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

            OnApplyTemplateHandler?.Invoke();
		}
	}
}
