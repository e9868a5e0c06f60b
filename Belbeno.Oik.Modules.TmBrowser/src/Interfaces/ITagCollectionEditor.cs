using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Interfaces;

/// <summary>
/// Dialog composing a signal list from the channel/RTU tree.
/// </summary>
public interface ITagCollectionEditor : IDialogDocument
{
}
