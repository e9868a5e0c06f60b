/*
 * MEF-exported editor for EditableTagList objects; each import gets its own instance, and after
 * base creation it replaces its view type with TagListEditorView.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Ui.Editors;
using Caliburn.Micro;
using Belbeno.Oik.Modules.TmBrowser.DataPresentation;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Editors;

//Редактор списков тегов
[Export(typeof(ITagListEditor))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class TagListEditor : EditorBase<EditableTagList>, ITagListEditor
{
    #region ctor .............................................................

    protected override void OnBaseCreated()
    {
        base.OnBaseCreated();  
        // The override comes after the base call, so it is applied on top of the base setup.
        OverrideViewType(typeof(TagListEditorView));
    }

    #endregion ctor
}
