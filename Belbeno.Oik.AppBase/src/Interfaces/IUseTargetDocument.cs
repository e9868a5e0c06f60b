using System;

namespace AppBaseNs.Interfaces;

/// <summary>
/// A side or popup document that works on the current workspace's document; its manager gives it a
/// resolver that is read at each use (it may return null).
/// </summary>
public interface IUseTargetDocument
{
    Func<IDocumentBase> TargetDocumentResolver { get; set; }
}
