/*
 * Plain holders of per-screen view state, mostly a Telerik splitter or grid layout. Every nullable
 * state starts as null until a layout is assigned. Only the classes deriving from NamedContext
 * carry that base; the others stand alone.
 */
using Belbeno.Oik.Tm.Interfaces;
using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Webadmin.Models;

/// <summary>View state kept per user and target (IUserContext); one instance per name for the named ones.</summary>
public abstract class NamedContext
{
}

public class InfoContext
{
    public SplitterState? SplitterState { get; set; }
}

public class MasterServiceTreeContext
{
    public SplitterState? SplitterState { get; set; }
}

public class TmsConfigContext : NamedContext
{
    public SplitterState? SplitterState { get; set; }
}

public class CalcConfigContext
{
    public SplitterState? SplitterState { get; set; }
}

public class UserListContext
{
    public SplitterState? SplitterState { get; set; }
}

public class BackupRestoreContext
{
    public SplitterState? SplitterState { get; set; }
}

public class TmsMonitorContext : NamedContext
{
    /// <summary>
    /// The monitor has two splitters, so each keeps its own state, independent of the other.
    /// </summary>
    public SplitterState? HorizontalSplitterState { get; set; }
    public SplitterState? VerticalSplitterState { get; set; }
    /// <summary>The user's tag lists: name to TM addresses.</summary>
    public Dictionary<string, List<string>> UserLists { get; set; } = new();
}

public class DeltaMonitorContext : NamedContext
{
    public SplitterState? SplitterState { get; set; }
}

public class ThreadsListContext
{
    public GridState<TmServerThread>? GridState { get; set; }
}

public class MasterServiceLogContext
{
    public GridState<TmServerLogRecord>? GridState { get; set; }
}

public class SecurityLogContext : NamedContext
{
    public GridState<SLogRecord>? GridState { get; set; }
}

public class ServerTreeContext
{
    public SplitterState? SplitterState { get; set; }
    /// <summary>
    /// Here the splitter's direction is kept too, starting as Vertical when nothing else is
    /// assigned.
    /// </summary>
    public SplitterOrientation SplitterOrientation { get; set; } = SplitterOrientation.Vertical;
}

/// <summary>What a TMS monitor traces: a point (or an RTU) of a type.</summary>
public class TmsTraceOptions
{
    /// <summary>
    /// Ch, Rtu and Point together form the traced address; nothing here checks their range, so any
    /// int is accepted.
    /// </summary>
    public int Ch { get; set; }
    public int Rtu { get; set; }
    public int Point { get; set; }
    public TmType Type { get; set; }
    /// <summary>
    /// Starts empty rather than null, so it can be shown without a null check.
    /// </summary>
    public string Title { get; set; } = string.Empty;
}
