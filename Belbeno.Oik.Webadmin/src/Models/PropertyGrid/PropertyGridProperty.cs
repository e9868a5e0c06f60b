using Belbeno.Oik.Webadmin.Interfaces;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Webadmin.Models.PropertyGrid;

/// <summary>
/// A class that represents a general property grid field.
/// </summary>
/// <typeparam name="T">The type of the value.</typeparam>
public abstract class PropertyGridProperty<T> : IPropertyGridProperty
{
    /// <summary>
    /// Initialize writes this field directly, so a freshly initialized property starts clean.
    /// </summary>
    private T _innerValue = default!;

    public abstract Type ComponentType { get; }

    /// <summary>
    /// Typed value of the property. 
    /// </summary>
    protected T InnerValue
    {
        get => _innerValue;
        set
        {
            // Every assignment raises IsDirty, even when the new value equals the old one. Only
            // SetClean resets it.
            _innerValue = value;
            IsDirty = true;
        }
    }

    public bool IsDirty { get; private set; }

    public string Name { get; private set; } = string.Empty;

    /// <summary>
    /// Order in which properties are retrieved from the model. Works with groups.
    /// If set to 0, property will be moved to the end.
    /// </summary>
    public int Order { get; private set; }

    public string DisplayName { get; private set; } = string.Empty;

    public bool Enabled { get; private set; } = true;

    public bool Visible { get; } = true;

    public string Group { get; private set; } = string.Empty;

    public Dictionary<string, object> ComponentParameters { get; } = new();

    public bool HasMenu { get; private set; }

    /// <summary>
    /// Until SetCallback assigns one, this is an empty callback and invoking it does nothing.
    /// </summary>
    public EventCallback<T> ValueChanged { get; set; }

    public object Value => InnerValue;

    /// <summary>
    /// Initialize properties that is shared among all property grid property types.
    /// </summary>
    /// <param name="value">Initial value of the property.</param>
    /// <param name="options">General property options.</param>
    protected void Initialize(T value, PropertyGridPropertyOptions options)
    {
        // The field is assigned instead of InnerValue so the initial value does not mark the
        // property dirty.
        _innerValue = value;
        Name = options.Name;
        DisplayName = options.DisplayName;
        Enabled = options.Enabled;
        Group = options.GroupName;
        Order = options.Order;
        HasMenu = options.HasMenu;
    }

    /// <summary>
    /// Marks property value as unchanged.
    /// </summary>
    public void SetClean() => IsDirty = false;

    /// <summary>
    /// Assigns a new <see cref="ValueChanged"/> EventCallback. Will override the default event callback.
    /// </summary>
    /// <param name="onValueChange">A delegate that will be invoked after value change, but before new value is set.</param>
    public void SetCallback(Action onValueChange) => ValueChanged = EventCallback.Factory.Create<T>(this, onValueChange);
    
    /// <summary>
    /// Assigns a new <see cref="ValueChanged"/> EventCallback. Will override the default event callback.
    /// </summary>
    /// <param name="onValueChange">An async delegate that will be invoked after value change, but before new value is set.</param>
    public void SetCallback(Func<Task> onValueChange) => ValueChanged =
        EventCallback.Factory.Create<T>(this, onValueChange);

    /// <summary>
    /// An event callback that is triggered after a property value has been changed.
    /// Will invoke <see cref="ValueChanged"/> EventCallback to check if value is correct.
    /// After invoke has completed, will apply a new value.
    /// </summary>
    private async Task OnValueChange(T newValue)
    {
        // The value is stored and marked dirty before ValueChanged runs, so the callback already
        // sees the new Value.
        InnerValue = newValue;

        // This keeps the rendered "Value" parameter in step with the edit, so a re-render shows
        // the new value. The check avoids adding "Value" when a derived class left it out.
        if (ComponentParameters.ContainsKey("Value"))
        {
            ComponentParameters["Value"] = newValue!;
        }

        await ValueChanged.InvokeAsync(newValue);
    }

    /// <summary>
    /// Prepares all the parameters for the component to be rendered.
    /// Must be overridden in derived classes and called after all
    /// the properties have been properly initialized.
    /// </summary>
    protected virtual void PrepareParameters()
    {
        // Dictionary.Add throws on a duplicate key. This method may therefore run only once per
        // instance, and derived classes must not add these keys themselves.
        ComponentParameters.Add("Value", InnerValue);
        ComponentParameters.Add("Enabled", Enabled);
        ComponentParameters.Add("ValueChanged", EventCallback.Factory.Create<T>(this, OnValueChange));
    }
}
