/*
 * A typed layer over the untyped editor base for editors bound to one model type. TypedData and
 * the caption hook cast the assigned data to TData, and EditModal wraps a typed OK callback into
 * the parameterless form that ShowModal expects.
 */
using AppBaseNs.Interfaces;
using System;

namespace AppBaseNs.Ui.Editors;

public abstract class EditorBase<TData> : EditorBase
    where TData : class, IEditableModel
{
    #region TData

    /// <summary>
    /// The cast throws InvalidCastException if the assigned data is not a TData. A null Data stays
    /// null.
    /// </summary>
    public TData TypedData => (TData)Data;

    protected override string BuildCaption(EditorMode mode, IEditableModel data)
    {
        return TypedBuildCaption(mode, (TData)data);
    }

    protected virtual string TypedBuildCaption(EditorMode mode, TData data)
    {
        return null;
    }

    #endregion
    #region Edit

    public bool EditModal(IGlobalModalService modalService, TData data, bool restoreOriginalDataWhenCancel = false, string caption = null, Func<TData, bool> onOk = null)
    {
        Func<bool> onOkConverted = null;
        if (onOk != null)
        {
            // The closure captures the data argument, so the callback sees the same object the
            // dialog edits.
            onOkConverted = () => onOk(data);
        }

        return ShowModal(EditorMode.Edit, data, restoreOriginalDataWhenCancel, caption, onOkConverted);
    }
    #endregion
}
