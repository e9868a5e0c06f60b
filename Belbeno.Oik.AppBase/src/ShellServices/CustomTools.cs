/*
 * Tools object for a custom window. It keeps an owner, overrides the view type, and tracks one
 * canvas coordinate, raising LocationChanged whenever that coordinate changes. The generic
 * subclasses expose Owner and View as typed properties by casting the base values.
 */
using AppBaseNs.Interfaces;
using AppBaseNs.UiServices;
using Belbeno.Oik.Utils.Services;

namespace AppBaseNs.ShellServices;

/// <summary>Инструменты кастомного окна.</summary>
public class CustomTools : InnerScreenLight, ICustomTools
{
    /// <summary>Конструктор.</summary>
    /// <param name="owner">Владелец.</param>
    /// <param name="viewType">Тип UserControl'а формы.</param>
    public CustomTools(object owner, Type viewType)
    {
        Owner = owner;
        OverrideViewType(viewType);
    }

    /// <inheritdoc/>
    public object Owner { get; }

    /// <inheritdoc/>
    public bool IsCanvasBound
    {
        // NaN, the initial value, means not bound to the canvas.
        get { return !Double.IsNaN(_canvasLeft); }
    }

     /// <inheritdoc/>
    public double CanvasLeft
    {
        get { return _canvasLeft; }
        set
        {
            // The equality check skips unchanged values, but NaN never equals NaN, so assigning
            // NaN again still raises the event.
            if (value == _canvasLeft)
                return;
            _canvasLeft = value;
            LocationChanged.RaiseOnCurrentThread();
        }
    }
    private double _canvasLeft = Double.NaN;

    /// <inheritdoc/>
    public void UpdateLocation(double canvasLeft)
    {
        CanvasLeft = canvasLeft;
    }

    /// <inheritdoc/>
    public EventHandlerCollection LocationChanged { get; } = [];
}

/// <inheritdoc />
public class CustomTools<TOwner>
    : CustomTools
    where TOwner : class
{
    /// <summary>Конструктор.</summary>
    /// <param name="owner">Владелец.</param>
    /// <param name="viewType">Тип UserControl'а формы.</param>
    public CustomTools(TOwner owner, Type viewType)
        : base(owner, viewType)
    {
    }

    /// <summary>Владелец.</summary>
    public new TOwner Owner
    {
        // The constructor only accepts a TOwner, so this cast holds.
        get { return (TOwner)base.Owner; }
    }
}

/// <inheritdoc />
public class CustomTools<TOwner, TView>
    : CustomTools<TOwner>
    where TOwner : class
    where TView : class
{
    /// <summary>Конструктор.</summary>
    /// <param name="owner">Владелец.</param>
    public CustomTools(TOwner owner)
        : base(owner, typeof(TView))
    {
    }

    /// <summary>UserControl формы.</summary>
    protected new TView View
    {
        // A direct cast, which throws if the base View is some other type.
        get { return (TView)base.View; }
    }
}
