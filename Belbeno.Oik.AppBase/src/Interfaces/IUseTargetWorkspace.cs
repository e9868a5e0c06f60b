using System;

namespace AppBaseNs.Interfaces;

/// <summary>
/// A side or popup document that works on the shell's current workspace; its manager gives it a
/// resolver that is read at each use.
/// </summary>
public interface IUseTargetWorkspace
{
    Func<IWorkspace> TargetWorkspaceResolver { get; set; }
}
