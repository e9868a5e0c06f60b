using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Interfaces;

/// <summary>
/// Editor of a user tag list (name, public flag); located by EditableTagList.
/// </summary>
public interface ITagListEditor : IEditorDocument
{
}
