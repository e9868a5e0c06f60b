/*
 * Wraps a CfTreeNode for editing and tracks separately whether its Disabled property or its file
 * content changed, until ClearModified resets both flags.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Interfaces;


namespace Belbeno.Oik.Webadmin.Models;

public class CalcTreeItem : ICalcTreeItem
{
    private bool _disabled;
    private string? _fileContent;

    public string FileName { get; set; } = string.Empty;

    public bool Disabled
    {
        get => _disabled;
        // Any assignment, even of the same value, marks the properties modified.
        set
        {
            _disabled = value;
            PropsModified = true;
        }
    }

    public string? FileContent
    {
        get => _fileContent;
        set
        {
            _fileContent = value;
            FileContentModified = true;
        }
    }

    public bool PropsModified { get; private set; }
    public bool FileContentModified { get; private set; }
    public bool Running { get; set; }
    public List<ICalcTreeItem>? Children { get; set; }
    public TmServer? TraceItem { get; set; }

    public CalcTreeItem()
    {
    }

    public CalcTreeItem(CfTreeNode originalNode)
    {
        FileName = originalNode.Name;
        // Disabled is read as true only when the stored value starts with '+'; a missing
        // dictionary or key leaves it false.
        if (originalNode.CfProperties == null || !originalNode.CfProperties.TryGetValue("Disabled", out var value)) return;
        _disabled = value.StartsWith('+');
    }

    /// <summary>
    /// Sets content without raising FileContentModified, so loaded text does not count as a change.
    /// </summary>
    public void InitFileContent(string content)
    {
        _fileContent = content;
    }

    public CfTreeNode ToCfTreeNode()
    {
        var treeNode = new CfTreeNode(FileName) { CfProperties = new Dictionary<string, string>() };
        // Only a disabled item writes the key, as "+", which the constructor reads back as true.
        if (Disabled) treeNode.CfProperties.Add("Disabled", "+");

        return treeNode;
    }

    /// <summary>
    /// For FileName "a.txt" this gives "a".
    /// </summary>
    public string Name => Path.GetFileNameWithoutExtension(FileName);

    public bool Modified => PropsModified || FileContentModified;

    public void ClearModified()
    {
        PropsModified = false;
        FileContentModified = false;
    }
}
