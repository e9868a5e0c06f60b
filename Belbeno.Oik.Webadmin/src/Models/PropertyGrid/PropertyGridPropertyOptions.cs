using System.Diagnostics.CodeAnalysis;
using Belbeno.Oik.Webadmin.Components;

namespace Belbeno.Oik.Webadmin.Models.PropertyGrid;

/// <summary>
/// General options that are used when invoking property grid properties' Init method.
/// </summary>
public class PropertyGridPropertyOptions
{
    /// <summary>
    /// Order in which properties are retrieved from the model. Works with groups.
    /// If set to 0, property will be moved to the end.
    /// </summary>
    public int Order { get; set; }

    /// <summary>
    /// Sets that initial property state.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Invisible name of the property. Can be used to sort and group properties.
    /// It is also being used by <see cref="PropertyGridMultiline"/> Modal component. 
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Display name of the property that is visible to the user.
    /// </summary>
    public string DisplayName { get; set; } = string.Empty;

    /// <summary>
    /// Group name of the property. Works with sorting.
    /// </summary>
    public string GroupName { get; set; } = string.Empty;

    /// <summary>
    /// If set to True, will take up additional size to display menu button and span.
    /// </summary>
    public bool HasMenu { get; set; } = false;
}

/// <summary>
/// Like every options type, Enabled defaults to false here, and Initialize copies it over the
/// property's default of true. It must be set explicitly to get an editable field. IsPassword is
/// read only once, at construction.
/// </summary>
public class PropertyGridStringPropertyOptions : PropertyGridPropertyOptions
{
    /// <summary>
    /// If set to True, will display a PasswordInput instead of regular one.
    /// </summary>
    public bool IsPassword { get; set; } = false;
}

/// <summary>
/// Custom options for property grid properties that represent values with min max boundaries. 
/// </summary>
/// <typeparam name="T">The type of value.</typeparam>
public class PropertyGridNumericPropertyOptions<T> : PropertyGridPropertyOptions
{
    /// <summary>
    /// Minimum value.
    /// </summary>
    public T MinimumValue { get; set; } = default!;

    /// <summary>
    /// Max value.
    /// </summary>
    public T MaximumValue { get; set; } = default!;
}

/// <summary>
/// With the empty defaults, the checked and unchecked states map to the same string, so both values
/// should be set.
/// </summary>
public class PropertyGridValuesCheckboxProperty : PropertyGridPropertyOptions
{
    /// <summary>
    /// Value for unchecked checkbox.
    /// </summary>
    public string NoValue { get; set; } = string.Empty;

    /// <summary>
    /// Value for checked checkox.
    /// </summary>
    public string YesValue { get; set; } = string.Empty;
}
