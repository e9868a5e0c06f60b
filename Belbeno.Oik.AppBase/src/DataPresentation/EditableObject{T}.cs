using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using System;

namespace AppBaseNs.DataPresentation
{
    /// <summary>
    /// Модель представления данных <see cref="EditableModel"/>.
    /// </summary>
    public class EditableObject<T> : EditableObject where T : class
    {
        /// <inheritdoc cref="EditableObject.DataObject"/>
        public new T DataObject => (T)base.DataObject;

        #region EditableObject

        #region constructors

        /// <inheritdoc cref="EditableObject(object)"/>
        public EditableObject(T dataObject)
            : base(dataObject, DataObjectEditMethod.PropertyGrid)
        {
        }

        /// <inheritdoc cref="EditableObject(object, DataObjectEditMethod)"/>
        public EditableObject(T dataObject, DataObjectEditMethod editMethod)
            : base(dataObject, ToEditorInterfaceType(editMethod))
        {
        }

        /// <inheritdoc />
        public EditableObject(T dataObject, Type editorInterfaceType) 
            : base(dataObject, editorInterfaceType)
        {
        }

        #endregion

        /// <summary>
        /// Редактирование объекта <see cref="EditableObject.DataObject"/> в диалоге <see  cref="EditableModel.EditModal"/>.
        /// </summary>
        /// <param name="restoreOriginalDataWhenCancel">Flag determines whether we should restore backup when calling onOk(...) delegate in the same place.</param>
        /// <param name="caption">Caption of the dialog.</param>
        /// <param name="onOk">Returns true is allowed to close aith Ok</param>
        public bool EditDataModal(bool restoreOriginalDataWhenCancel = false,
            string caption = null, Func<T, bool> onOk = null)
        {
            // Adapts the typed callback to the Func<bool> that EditModal expects. A null onOk
            // stays null, so the editor gets no callback at all.
            Func<bool> onOk2 = null;
            if (onOk != null)
                onOk2 = () => onOk(this.DataObject);
            return EditModal(restoreOriginalDataWhenCancel, caption, onOk2);
        }
        #endregion EditableObject
    }
}
