namespace Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes;

/// <summary>
/// An attribute that tells Property Grid to ignore a property and not
/// generate a new property from it.
///
/// Property is determined by a value of a different property (see <see cref="DependentUpon"/>)
/// and its condition (see <see cref="Condition"/>) must be true for ignore to apply.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public class IgnoreIfAttribute(string dependentUpon, bool condition = true) : Attribute
{
    /// <summary>
    /// A PGP name of a property that the annotated property or field depends upon.
    /// </summary>
    public string DependentUpon { get; set; } = dependentUpon;
    
    /// <summary>
    /// A boolean value that must be met to ignore the annotated property or field.
    /// </summary>
    public bool Condition { get; set; } = condition;
}
