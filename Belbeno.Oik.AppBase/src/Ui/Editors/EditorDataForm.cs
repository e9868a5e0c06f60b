using System;
using AppBaseNs.Interfaces;
using System.ComponentModel.Composition;
using Telerik.Windows.Controls.Data.DataForm;

namespace AppBaseNs.Ui.Editors;

[Export(typeof(IEditorDataFormDocument))]
[PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
public class EditorDataForm : EditorBase, IEditorDataFormDocument
{
    public EditorDataForm()
    {}

    protected override void OnBaseCreated()
    {
        base.OnBaseCreated();
        
        OverrideViewType(typeof(EditorDataFormView));
    }
    #region View

    /// <summary>
    /// Hides EditorBase's untyped View with the typed interface.
    /// </summary>
    protected IEditorDataFormView View { get; private set; }

    protected override void OnViewAttached(object view, object context)
    {
        base.OnViewAttached(view, context);

        // Prefers the view EditorBase recorded and falls back to the argument.
        view = base.View ?? view;

        if (View != null)
        {
            // Once a view is held, attaching a different one throws.
            if (view != View)
                throw new SystemException("ERROR");
        }

        View = view as IEditorDataFormView;
        // A view that does not implement IEditorDataFormView throws here.
        ArgumentNullException.ThrowIfNull(View, "IDataFormEditorView");
    }

    protected override void OnViewLoaded(object view)
    {
        base.OnViewLoaded(view);

        // The view needs this call before any of its edit events can reach the editor.
        View.OnModelLoaded(this);
    }

    public override object GetView(object context = null)
    {
        return View ?? base.GetView(context);
    }

    public virtual void OnAutoGeneratingField(AutoGeneratingFieldEventArgs ea)
    {
    }
    #endregion
}
