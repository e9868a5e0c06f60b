/*
 * An editor for EditableObject models shown in a Telerik property grid. It is exported for MEF as
 * a new instance per import. It sets its view type and a default OK button text when created,
 * keeps the attached view typed, and takes the label column width from the data once data is
 * assigned. The default text set here is replaced by the data's own OK text when the data has one,
 * because OnDataAssigned runs later.
 */
using System;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using System.ComponentModel.Composition;
using System.Windows;
using Telerik.Windows.Controls.Data.DataForm;

namespace AppBaseNs.Ui.Editors;

[Export(typeof(IPropertyGridEditorDocument))]
[PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
public class PropertyGridEditor : EditorBase<EditableObject>, IPropertyGridEditorDocument
{
    /// <summary>
    /// Starts from the shared default and can be replaced per data object in OnDataAssigned.
    /// </summary>
    public GridLength LabelColumnWidth { get; set; } = CoreVars.PropertyGridLabelColumnWidth;

    public PropertyGridEditor()
    {}

    protected override void OnBaseCreated()
    {
        base.OnBaseCreated();

        OverrideViewType(typeof(PropertyGridEditorView));

        OkButtonContent = "Сохранить изменения";
    }

    #region View

    protected IPropertyGridEditorView View { get; private set; }

    protected override void OnViewAttached(object view, object context)
    {
        base.OnViewAttached(view, context);

        view = base.View ?? view;

        // Rejects a second, different view, and rejects a view that is not an
        // IPropertyGridEditorView.
        if (View != null)
        {
            if (view != View)
                throw new SystemException("ERROR");
        }

        View = view as IPropertyGridEditorView;
        ArgumentNullException.ThrowIfNull(View, nameof(IPropertyGridEditorView));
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

    #endregion
    #region Virtual

    public virtual void OnAutoGeneratingField(AutoGeneratingFieldEventArgs ea)
    {
    }

    /// <summary>
    /// Caption comes before the restore flag here, unlike the inherited typed EditModal.
    /// </summary>
    public bool EditModal(EditableObject data, string caption = null, bool restoreOriginalDataWhenCancel = false, Func<EditableObject, bool> onOk = null)
    {
        Func<bool> onOkConverted = null;
        if (onOk != null)
        {
            onOkConverted = () => onOk(data);
        }

        return ShowModal(EditorMode.Edit, data, restoreOriginalDataWhenCancel, caption, onOkConverted);
    }

    protected override void OnDataAssigned()
    {
        base.OnDataAssigned();

        // Runs after the base, so the sizes, buttons and child screens are already applied. A null
        // width keeps the default.
        if (TypedData.LabelColumnWidth.HasValue)
        {
            LabelColumnWidth = TypedData.LabelColumnWidth.Value;
        }
    }
    #endregion
}
