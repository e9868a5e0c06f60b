using System;

namespace AppBaseNs.Interfaces;

/// <summary>
/// A side or popup document that works on the shell's current workspace holder; its manager gives
/// it a resolver that is read at each use, so a tab change is seen.
/// </summary>
public interface IUseTargetWorkspaceHolder
{
    Func<IWorkspaceHolder> TargetWorkspaceHolderResolver { get; set; }
}
