namespace Belbeno.Oik.Webadmin.Interfaces;

/// <summary>
/// A model the property grid edits: its public properties are the grid's rows.
/// </summary>
public interface IPropertyGridModel
{
}
