/*
 * Data-form editor for an EditableObject. It swaps in DataFormEditorView, caches the view once
 * attached, and hands itself to that view once loaded, so the view can report commit or cancel
 * back through DoOk and DoCancel.
 */
using System;
using System.ComponentModel.Composition;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using Caliburn.Micro;
using Telerik.Windows.Controls.Data.DataForm;

namespace AppBaseNs.Ui.Editors;

[Export(typeof(IDataFormEditorDocument))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class DataFormEditor : EditorBase<EditableObject>, IDataFormEditorDocument
{
    protected override void OnBaseCreated()
    {
        base.OnBaseCreated();
        OverrideViewType(typeof(DataFormEditorView));
    }
    
    protected IDataFormEditorView View { get; private set; }

    protected override void OnViewAttached(object view, object context)
    {
        base.OnViewAttached(view, context);

        // Prefers the view the base already holds. A second, different view throws, and a view
        // that lacks IDataFormEditorView fails with ArgumentNullException.
        view = base.View ?? view;
        if (View != null && view != View)
            throw new SystemException("ERROR");

        View = view as IDataFormEditorView;
        ArgumentNullException.ThrowIfNull(View, nameof(IDataFormEditorView));
    }
 
    protected override void OnViewLoaded(object view)
    {
        base.OnViewLoaded(view);
        View.OnModelLoaded(this);
    }

    public override object GetView(object context = null)
    {
        return View ?? base.GetView(context);
    }

    public virtual void OnAutoGeneratingField(AutoGeneratingFieldEventArgs ea)
    {
    }
}
