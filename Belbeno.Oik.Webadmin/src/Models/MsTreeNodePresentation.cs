/*
 * Turns the master service tree between the configuration model (MSTreeNode with
 * MSTreeNodeProperties) and its editable presentation, and builds new nodes of a chosen kind. A
 * node's kind is derived from its program name, and its property presentation class is picked by
 * pattern matching on the model's property type, with shared fields (NoStart, PipeName, reserve
 * settings) copied in separate steps after the match. ToModel and ToPresentation walk the children
 * recursively, so converting the root converts the whole tree, with each child linked to its
 * converted parent.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Utils;

namespace Belbeno.Oik.Webadmin.Models;

/// <summary>
/// A node of the master service tree as the tree list and the property grid show it.
/// </summary>
public class MsTreeNodePresentation
{
    /// <summary>
    /// The program name, such as "pcsrv"; Type and LocalizedName are both derived from it.
    /// </summary>
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Null only for the root; FullName walks up through it.
    /// </summary>
    public MsTreeNodePresentation? Parent { get; set; }
    /// <summary>Added in this session, not yet saved.</summary>
    public bool IsNew { get; private set; }
    /// <summary>The path of names from the root ("portcore/pcsrv TMS").</summary>
    public string FullName => (Parent == null ? "" : Parent.FullName + "/") + (Comment.Length > 0 ? $"{Name} {Comment}" : Name);
    /// <summary>
    /// Null when the node has no children; ToPresentation never sets an empty list here.
    /// </summary>
    public List<MsTreeNodePresentation>? Children { get; set; }
    /// <summary>
    /// Replaced by a kind-specific presentation in CreateTreeNode and ToPresentation.
    /// </summary>
    public BaseNodePropertyPresentation Properties { get; set; } = new MsTreeNodePropertyPresentation();

    /// <summary>
    /// Both "portcore" and "_master_.exe" count as the master service; any name not listed gives
    /// Unknown.
    /// </summary>
    public MsNodeType Type => Name switch
    {
        "portcore" or "_master_.exe" => MsNodeType.MasterService,
        "pcsrv" => MsNodeType.Tm,
        "rbsrv" => MsNodeType.Rb,
        "delta_pc" => MsNodeType.Delta,
        "tmcalc_pc" => MsNodeType.TmCalc,
        "_ext_pc" => MsNodeType.ExternalTask,
        "abku_pc" => MsNodeType.AutoBackup,
        _ => MsNodeType.Unknown,
    };

    /// <summary>
    /// The display name for the program name, from the localization helper.
    /// </summary>
    public string LocalizedName => LocalizationUtil.GetMsTreeNodeName(Name);

    /// <summary>The server's pipe name, if the node has one.</summary>
    public string Comment => (Properties as ChildNodePropertyPresentation)?.PipeName ?? string.Empty;

    /// <summary>A new node of a kind, with the default properties of its kind.</summary>
    public static MsTreeNodePresentation CreateTreeNode(MsNodeType type, MsTreeNodePresentation? parent) => new()
    {
        Parent = parent,
        IsNew = true,
        Name = type switch
        {
            MsNodeType.Tm => "pcsrv",
            MsNodeType.Rb => "rbsrv",
            MsNodeType.Delta => "delta_pc",
            MsNodeType.TmCalc => "tmcalc_pc",
            MsNodeType.ExternalTask => "_ext_pc",
            MsNodeType.AutoBackup => "abku_pc",
            _ => "portcore",
        },
        Properties = type switch
        {
            MsNodeType.Tm => new NewTmsNodePropertyPresentation(),
            MsNodeType.Rb => new RbsNodePropertyPresentation(),
            MsNodeType.TmCalc => new TmCalcNodePropertyPresentation(),
            MsNodeType.ExternalTask => new ExternalTaskNodePropertyPresentation(),
            MsNodeType.Delta => new ChildNodePropertyPresentation(),
            _ => new MsTreeNodePropertyPresentation(),
        },
    };

    /// <summary>
    /// Builds the model node first so each child can be converted with it as its parent; a null
    /// Children list becomes an empty list, so the model always has a list.
    /// </summary>
    public MSTreeNode ToModel(MSTreeNode? parent = null)
    {
        var node = new MSTreeNode(Name, parent) { Properties = ToModel(Properties) };
        node.Children = Children?.Select(c => c.ToModel(node)).ToList() ?? new List<MSTreeNode>();
        return node;
    }

    /// <summary>
    /// The switch picks the model class from the presentation's type, copying only the fields of
    /// that class; arms are tried in order, so a more derived presentation type must come before a
    /// base one it would also match.
    /// </summary>
    private static MSTreeNodeProperties ToModel(BaseNodePropertyPresentation p)
    {
        MSTreeNodeProperties model = p switch
        {
            RbsNodePropertyPresentation r => new RbsNodeProperties
            {
                RbfDirectory = r.RbfDirectory, DocPath = r.DocPath, JournalSqlcs = r.JournalSqlcs, DtmxSqlcs = r.DtmxSqlcs,
                BinPath = r.BinPath, DataPath = r.DataPath, RedirectorPort = r.RedirectorPort,
            },
            NewTmsNodePropertyPresentation t => new TmsNodeProperties { PassiveMode = t.PassiveMode },
            ReservedNodePropertyPresentation => new ReservedNodeProperties(),
            TmCalcNodePropertyPresentation c => new TmCalcNodeProperties { FUnr = c.FUnr, SRel = c.SRel },
            ExternalTaskNodePropertyPresentation e => new ExternalTaskNodeProperties
            {
                TaskPath = e.TaskPath, TaskArguments = e.TaskArguments, ConfigurationFilePath = e.ConfigurationFilePath,
            },
            ChildNodePropertyPresentation => new ChildNodeProperties(),
            _ => new MSTreeNodeProperties(),
        };
        // NoStart and PipeName are copied after the switch so that every presentation deriving
        // from these bases keeps them, whichever arm created the model.
        if (p is MsTreeNodePropertyPresentation ms) model.NoStart = ms.NoStart;
        if (p is ChildNodePropertyPresentation child) ((ChildNodeProperties)model).PipeName = child.PipeName;
        // The reserve settings are copied only when both sides are the reserved types; Type is
        // stored as a plain int in the model.
        if (p is ReservedNodePropertyPresentation res && model is ReservedNodeProperties reserved)
        {
            reserved.Type = (int)res.Type;
            reserved.Port = res.Port;
            reserved.BPort = res.BPort;
            reserved.CopyConfig = res.CopyConfig;
            reserved.StopInactive = res.StopInactive;
            reserved.BindAddr = res.BindAddr;
            reserved.Addr = res.Addr;
            reserved.AbortTo = res.AbortTo;
            reserved.RetakeTo = res.RetakeTo;
        }
        return model;
    }

    /// <summary>
    /// The reverse of ToModel; progName is needed because reserved properties of a "pcsrv" node are
    /// shown as a new-style TMS node, with PassiveMode left at its default and the reserve settings
    /// not carried over.
    /// </summary>
    internal static BaseNodePropertyPresentation ToPresentation(string progName, MSTreeNodeProperties? p)
    {
        BaseNodePropertyPresentation presentation = p switch
        {
            RbsNodeProperties r => new RbsNodePropertyPresentation
            {
                RbfDirectory = r.RbfDirectory, DocPath = r.DocPath, JournalSqlcs = r.JournalSqlcs, DtmxSqlcs = r.DtmxSqlcs,
                BinPath = r.BinPath, DataPath = r.DataPath, RedirectorPort = r.RedirectorPort,
            },
            TmsNodeProperties t => new NewTmsNodePropertyPresentation { PassiveMode = t.PassiveMode },
            ReservedNodeProperties when progName == "pcsrv" => new NewTmsNodePropertyPresentation(),
            ReservedNodeProperties => new ReservedNodePropertyPresentation(),
            TmCalcNodeProperties c => new TmCalcNodePropertyPresentation { FUnr = c.FUnr, SRel = c.SRel },
            ExternalTaskNodeProperties e => new ExternalTaskNodePropertyPresentation
            {
                TaskPath = e.TaskPath, TaskArguments = e.TaskArguments, ConfigurationFilePath = e.ConfigurationFilePath,
            },
            ChildNodeProperties => new ChildNodePropertyPresentation(),
            _ => new MsTreeNodePropertyPresentation(),
        };
        // NoStart is false when the model has no properties at all (p is null, which falls to the
        // default arm).
        if (presentation is MsTreeNodePropertyPresentation ms) ms.NoStart = p?.NoStart ?? false;
        if (presentation is ChildNodePropertyPresentation child && p is ChildNodeProperties childModel)
            child.PipeName = childModel.PipeName;
        if (presentation is ReservedNodePropertyPresentation res && p is ReservedNodeProperties reserved)
        {
            // The stored int is cast back to ReserveType, the reverse of the cast in ToModel.
            res.Type = (ReserveType)reserved.Type;
            res.Port = reserved.Port;
            res.BPort = reserved.BPort;
            res.CopyConfig = reserved.CopyConfig;
            res.StopInactive = reserved.StopInactive;
            res.BindAddr = reserved.BindAddr;
            res.Addr = reserved.Addr;
            res.AbortTo = reserved.AbortTo;
            res.RetakeTo = reserved.RetakeTo;
        }
        return presentation;
    }
}

/// <summary>
/// Entry point for converting a loaded model tree into presentation nodes.
/// </summary>
public static class MsTreeNodeExtensions
{
    public static MsTreeNodePresentation ToPresentation(this MSTreeNode node, MsTreeNodePresentation? parent = null)
    {
        var presentation = new MsTreeNodePresentation
        {
            Name = node.ProgName, Parent = parent, Properties = MsTreeNodePresentation.ToPresentation(node.ProgName, node.Properties),
        };
        // The presentation is created before its children so they can take it as Parent; a model
        // with zero children gives null, the reverse of ToModel turning null into an empty list.
        presentation.Children = node.Children.Count == 0 ? null : node.Children.Select(c => c.ToPresentation(presentation)).ToList();
        return presentation;
    }
}
