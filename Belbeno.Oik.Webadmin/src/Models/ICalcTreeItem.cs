namespace Belbeno.Oik.Webadmin.Models;

/// <summary>
/// A row of the calc configuration tree: the root or a script.
/// </summary>
public interface ICalcTreeItem
{
    string Name { get; }
    bool Modified { get; }
    List<ICalcTreeItem>? Children { get; set; }
    void ClearModified();
}
