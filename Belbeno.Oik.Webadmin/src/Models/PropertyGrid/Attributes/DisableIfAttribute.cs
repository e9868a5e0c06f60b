namespace Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes;

/// <summary>
/// An attribute that will disable a PropertyGridProperty when the one specified
/// in <see cref="DependentUpon"/> has a specified value.
/// A specified value is being configured using <see cref="Condition"/>.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class DisableIfAttribute(string dependentUpon, bool condition = true) : Attribute
{
    /// <summary>
    /// A PGP name that the annotated property depends upon.
    /// </summary>
    public string DependentUpon { get; set; } = dependentUpon;
    
    /// <summary>
    /// A value that dependent property must have in order to have the
    /// annotated property disabled.
    /// </summary>
    public bool Condition { get; set; } = condition;
}
