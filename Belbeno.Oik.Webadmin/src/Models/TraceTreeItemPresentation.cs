using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Utils;

namespace Belbeno.Oik.Webadmin.Models;

/// <summary>
/// Used by trace treeview
/// </summary>
public abstract class TraceTreeItemPresentation
{
    /// <summary>
    /// Fixed at construction and returned by GetHashCode, so it holds even if properties change
    /// later while the item sits in a set.
    /// </summary>
    private readonly int _hashCode;

    protected TraceTreeItemPresentation(int hashCode)
    {
        _hashCode = hashCode;
    }

    /// <summary>
    /// Gets the id of the process to which this item belongs.
    /// </summary>
    public uint ProcessId { get; protected set; }

    /// <summary>
    /// Gets the parent server item, or null for a root item.
    /// </summary>
    public TraceTreeItemPresentation? Parent { get; protected set; }

    /// <summary>
    /// Gets the Time when the item appeared in the system.
    /// </summary>
    public DateTime? CreationTime { get; protected set; }
    /// <summary>
    /// Gets the thread id in which process of this item is running.
    /// </summary>
    public uint ThreadId { get; protected set; }

    /// <summary>
    /// Gets item children.
    /// </summary>
    public List<TraceTreeItemPresentation>? Children { get; protected set; }

    /// <summary>
    /// Gets a flag that shows if item has children.
    /// </summary>
    public bool HasChildren => Children?.Count > 0;

    /// <summary>
    /// Gets the displayed in tree.
    /// </summary>
    public string DisplayName => Name + " " + Comment;

    /// <summary>
    /// Gets or sets the item global name.<br/>
    /// If this is a client, then <see cref="Name"/> contains "pipe1.pipe2 nickname"
    /// </summary>
    public string Name { get; protected set; } = string.Empty;

    /// <summary>
    /// Gets the comment.
    /// </summary>
    public string Comment { get; protected set; } = string.Empty;

    public override bool Equals(object? obj)
    {
        // Routes to the typed overload, which compares properties rather than references.
        return obj is TraceTreeItemPresentation data && Equals(data);
    }

    /// <summary>
    /// Gets teh flat list of all children where <paramref name="predicate"/> is fulfilled
    /// </summary>
    /// <param name="predicate"></param>
    /// <returns></returns>
    public IEnumerable<TraceTreeItemPresentation> GetFlatDataWhere(Func<TraceTreeItemPresentation, bool> predicate)
    {
        // Depth-first, parent before its children; the result is empty when nothing matches.
        var result = new List<TraceTreeItemPresentation>();
        if (predicate.Invoke(this))
        {
            result.Add(this);
        }

        if (Children is null)
        {
            return result;
        }

        foreach (var item in Children)
        {
            result.AddRange(item.GetFlatDataWhere(predicate));
        }

        return result;
    }

    /// <summary>
    /// Determines whether the specified <see cref="TraceTreeItemPresentation"/> is equal to this instance.<br/>
    /// It is to check not the references but the properties
    /// </summary>
    /// <param name="comparison">The <see cref="TraceTreeItemPresentation"/> to compare with this instance.</param>
    /// <returns>
    ///   <c>true</c> if the specified <see cref="TraceTreeItemPresentation" /> is equal to this instance; otherwise, <c>false</c>.
    /// </returns>
    public bool Equals(TraceTreeItemPresentation? comparison)
    {
        if (comparison is null)
        {
            return false;
        }

        if (ReferenceEquals(this, comparison))
        {
            return true;
        }

        // here property check
        if (Children is null && comparison.Children is not null)
        {
            return false;
        }
        else if (Children is not null && comparison.Children is null)
        {
            return false;
        }

        var compareChildrenResult = true;
        if (Children is not null && comparison.Children is not null)
        {
            // Children are compared as sets: order and duplicates are ignored, and the comparison
            // recurses through their own Equals.
            HashSet<TraceTreeItemPresentation> first = new(Children);
            HashSet<TraceTreeItemPresentation> second = new(comparison.Children);
            compareChildrenResult = first.SetEquals(second);
        }

        // ProcessId, ThreadId and Parent take no part in equality, so the same item seen again
        // with a new process id still counts as equal.
        return Name == comparison.Name &&
               Comment == comparison.Comment &&
               CreationTime == comparison.CreationTime &&
               compareChildrenResult;
    }

    /// <summary>
    /// Objects equality.
    /// </summary>
    /// <param name="left">Object.</param>
    /// <param name="right">Object.</param>
    /// <returns>Equal objects.</returns>
    public static bool operator ==(TraceTreeItemPresentation? left, TraceTreeItemPresentation? right)
    {
        // Two nulls are equal; a null left with a non-null right is not.
        if (left is null)
        {
            return right is null;
        }

        return left.Equals(right);
    }

    /// <summary>
    /// Objects inequality.
    /// </summary>
    /// <param name="left">Object.</param>
    /// <param name="right">Object.</param>
    /// <returns>Unequal objects.</returns>
    public static bool operator !=(TraceTreeItemPresentation? left, TraceTreeItemPresentation? right)
    {
        return (left == right) is false;
    }

    public TraceDto GetTraceDto()
    {
        return new TraceDto()
        {
            Name = Name,
            Comment = Comment,
            ProcessId = ProcessId,
            ThreadId = ThreadId,
            DisplayName = string.Empty
        };
    }

    public override int GetHashCode()
    {
        return _hashCode;
    }
}

/// <summary>
/// Used by server trace treeview
/// </summary>
public class ServerTraceItemPresentation : TraceTreeItemPresentation
{
    /// <summary>
    /// Control is available only for a non-root item with process id above 2 that has no server
    /// children; a root item, or one with id 0, 1 or 2, always reports unavailable.
    /// </summary>
    public bool ControlUnavailable => Parent is not null && ProcessId > 2
        ? Children?.Any(x => x is ServerTraceItemPresentation) is true
        : true;

    /// <summary>
    /// Children are built recursively, servers first, then users, each pointing back to this item
    /// as parent.
    /// </summary>
    public ServerTraceItemPresentation(TmServer node, TraceTreeItemPresentation? parent = null)
        : base((node.Name, node.Comment, node.Signature, node.Unique).ToTuple().GetHashCode())
    {
        ProcessId = node.ProcessId;
        Parent = parent;
        Name = node.Name;
        Comment = node.Comment;
        CreationTime = node.CreationTime;
        ThreadId = node.ThreadId;

        // A non-default reserve state replaces the node comment with a localized text keyed by
        // that state.
        if (node.ResState != default)
        {
            Comment = LocalizationUtil.GetLocalizedName($"{nameof(TraceTreeItemPresentation)}__ReserveState_{node.ResState}");
        }

        // A HashSet drops children that compare equal (same name, comment, creation time and
        // children), so duplicates appear once and the list order follows the set, not the source.
        HashSet<TraceTreeItemPresentation> items = new HashSet<TraceTreeItemPresentation>();
        foreach (var childServer in node.Children)
        {
            items.Add(new ServerTraceItemPresentation(childServer, this));
        }

        foreach (var childUser in node.Users)
        {
            items.Add(new UserTraceItemPresentation(childUser, this));
        }

        // Children stays null rather than empty when there are none, which Equals and
        // GetFlatDataWhere rely on.
        if (items.Any())
        {
            Children = items.ToList();
        }
    }
}

/// <summary>
/// Used by user trace treeview
/// </summary>
public class UserTraceItemPresentation : TraceTreeItemPresentation
{
    /// <summary>
    /// Users are always leaves; Children stays null.
    /// </summary>
    public UserTraceItemPresentation(TmUser node, TraceTreeItemPresentation? parent = null)
        : base((node.Name, node.Comment, node.Signature, node.Unique).ToTuple().GetHashCode())
    {
        ProcessId = node.ProcessId;
        Parent = parent;
        Name = node.Name;
        Comment = node.Comment;
        CreationTime = node.CreationTime;
        ThreadId = node.ThreadId;
    }
}
