/*
 * Bookmark editor document, exported through MEF as a new instance for each import, that reuses
 * the shared editor base but shows BookmarkEditorView.
 */
using System.ComponentModel.Composition;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using Caliburn.Micro;

namespace AppBaseNs.Ui.Editors;

[Export(typeof(IBookmarkEditorDocument))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class BookmarkEditor : EditorBase<EditableBookmark>, IBookmarkEditorDocument
{
    protected override void OnBaseCreated()
    {
        base.OnBaseCreated();
        OverrideViewType(typeof(BookmarkEditorView));
    }
}
