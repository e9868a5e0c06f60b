/*
 * Suppresses user input across the application while Infrastructure reports the UI as locked.
 * Elements flagged with the AllowedInput attached property, and dialogs registered through
 * AllowDialog, are exempt. Install attaches class handlers once for preview mouse, wheel, key,
 * text and drag events on UIElement, plus double-click on Control. Each handler calls Block, which
 * marks the event handled unless the UI is unlocked or the source is exempt. An exemption is found
 * by walking up from the original source through visual parents, or logical parents for non-visual
 * nodes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using AppBaseNs.InfrastructureNs;
using Telerik.Windows.Controls;

namespace AppBaseNs.Windows;

internal static class UiInputLock
{
    /// <summary>
    /// Stops a second Install from attaching each class handler again.
    /// </summary>
    private static bool _isInstalled;

    /// <summary>
    /// Weak references keep registration from holding closed dialogs alive. Collected entries stay
    /// in the list with a null Target until ResetDialogs.
    /// </summary>
    private static readonly List<WeakReference> AllowedDialogs = [];

    public static readonly DependencyProperty AllowedInputProperty =
        DependencyProperty.RegisterAttached(
            "AllowedInput",
            typeof(bool),
            typeof(UiInputLock),
            new PropertyMetadata(false));

    public static bool GetAllowedInput(DependencyObject element)
    {
        // A null element counts as not allowed.
        return element != null && (bool)element.GetValue(AllowedInputProperty);
    }

    public static void SetAllowedInput(DependencyObject element, bool value)
    {
        element?.SetValue(AllowedInputProperty, value);
    }

    /// <summary>
    /// When Infrastructure is absent, the UI is treated as unlocked.
    /// </summary>
    private static bool IsLocked => Infrastructure.Instance?.IsUiLocked == true;

    internal static void Install()
    {
        if (_isInstalled)
        {
            return;
        }

        _isInstalled = true;

        Register(typeof(UIElement), UIElement.PreviewMouseDownEvent, new MouseButtonEventHandler(OnPreviewMouseButton));
        Register(typeof(UIElement), UIElement.PreviewMouseUpEvent, new MouseButtonEventHandler(OnPreviewMouseButton));
        Register(typeof(UIElement), UIElement.PreviewMouseWheelEvent, new MouseWheelEventHandler(OnPreviewMouseWheel));
        Register(typeof(UIElement), UIElement.PreviewKeyDownEvent, new KeyEventHandler(OnPreviewKey));
        Register(typeof(UIElement), UIElement.PreviewKeyUpEvent, new KeyEventHandler(OnPreviewKey));
        Register(typeof(UIElement), UIElement.PreviewTextInputEvent, new TextCompositionEventHandler(OnPreviewTextInput));
        Register(typeof(UIElement), UIElement.PreviewDragEnterEvent, new DragEventHandler(OnPreviewDrag));
        Register(typeof(UIElement), UIElement.PreviewDragOverEvent, new DragEventHandler(OnPreviewDrag));
        Register(typeof(UIElement), UIElement.PreviewDropEvent, new DragEventHandler(OnPreviewDrag));
        // PreviewMouseDoubleClick is defined on Control, not UIElement, so it needs its own
        // registration.
        Register(typeof(Control), Control.PreviewMouseDoubleClickEvent, new MouseButtonEventHandler(OnPreviewMouseButton));
    }

    internal static void ResetDialogs()
    {
        AllowedDialogs.Clear();
    }

    internal static void AllowDialog(RadWindow dialog)
    {
        if (dialog == null)
        {
            return;
        }

        AllowedDialogs.Add(new WeakReference(dialog));
    }

    private static void Register(Type classType, RoutedEvent routedEvent, Delegate handler)
    {
        // handledEventsToo is true, so the lock also applies to events an earlier handler already
        // handled; Block only ever sets Handled to true.
        EventManager.RegisterClassHandler(classType, routedEvent, handler, true);
    }

    private static void OnPreviewMouseButton(object sender, MouseButtonEventArgs e)
    {
        Block(e, e.OriginalSource);
    }

    private static void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        Block(e, e.OriginalSource);
    }

    private static void OnPreviewKey(object sender, KeyEventArgs e)
    {
        Block(e, e.OriginalSource);
    }

    private static void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        Block(e, e.OriginalSource);
    }

    private static void OnPreviewDrag(object sender, DragEventArgs e)
    {
        Block(e, e.OriginalSource);
    }

    private static void Block(RoutedEventArgs e, object originalSource)
    {
        if (!IsLocked)
        {
            return;
        }

        if (IsAllowed(originalSource))
        {
            return;
        }

        // The tunneling and bubbling pair share the same event args, so handling the preview event
        // also stops the matching bubbling event.
        e.Handled = true;
    }

    private static bool IsAllowed(object originalSource)
    {
        if (originalSource is not DependencyObject dependencyObject)
        {
            return false;
        }

        // A TextBox inside a registered RadWindow passes because the walk reaches that RadWindow;
        // a flag on any ancestor is enough.
        for (var current = dependencyObject; current != null; current = GetParent(current))
        {
            if (GetAllowedInput(current))
            {
                return true;
            }

            if (current is RadWindow dialog && IsAllowedDialog(dialog))
            {
                return true;
            }
        }

        return false;
    }

    private static DependencyObject? GetParent(DependencyObject item)
    {
        // VisualTreeHelper.GetParent throws for nodes that are neither Visual nor Visual3D, such
        // as text elements, so those use the logical parent.
        if (item is Visual or Visual3D)
        {
            return VisualTreeHelper.GetParent(item);
        }

        return LogicalTreeHelper.GetParent(item);
    }

    private static bool IsAllowedDialog(RadWindow dialog)
    {
        foreach (var weakReference in AllowedDialogs)
        {
            // Matching is by identity, so only the exact registered instance is exempt.
            if (weakReference.Target is RadWindow allowedDialog && ReferenceEquals(allowedDialog, dialog))
            {
                return true;
            }
        }

        return false;
    }
}
