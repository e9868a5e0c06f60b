/*
 * Editor document that edits an EditableObject modally, with an optional caption, a
 * restore-on-cancel flag and an onOk predicate, and returns a bool.
 */
using System;
using AppBaseNs.DataPresentation;
using AppBaseNs.InfrastructureNs;

namespace AppBaseNs.Interfaces
{
    public interface IPropertyGridEditorDocument : IEditorDocument
    {
        bool EditModal(AppBaseNs.DataPresentation.EditableObject data, string caption = null, bool restoreOriginalDataWhenCancel = false,
            Func<AppBaseNs.DataPresentation.EditableObject, bool> onOk = null);
    }
}
