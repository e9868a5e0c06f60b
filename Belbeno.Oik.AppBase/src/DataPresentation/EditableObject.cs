using AppBaseNs.Interfaces;
using System;
using System.Windows;

namespace AppBaseNs.DataPresentation
{
    /// <summary>
    /// Модель представления объекта данных <see cref="DataObject"/>.
    /// </summary>
    public class EditableObject : EditableModel
    {
        /// <summary>
        /// The editor interface is fixed when the object is constructed. It replaces the attribute
        /// lookup used by EditableModel.
        /// </summary>
        private readonly Type _editorInterfaceType;

        #region EditableObject

        #region constructors

        /// <summary>
        /// Конструктор с редактированием в PropertyGrid.
        /// </summary>
        public EditableObject(object dataObject)
            : this(dataObject, DataObjectEditMethod.PropertyGrid)
        {
        }

        /// <summary>
        /// Конструктор с указанием способа редактирования.
        /// </summary>
        public EditableObject(object dataObject, DataObjectEditMethod editMethod)
            : this(dataObject, ToEditorInterfaceType(editMethod))
        {

        }

        protected static Type ToEditorInterfaceType(DataObjectEditMethod editMethod)
        {
            // Only DataForm selects the data form editor. Every other DataObjectEditMethod value,
            // including PropertyGrid, maps to the property grid editor.
            if (editMethod == DataObjectEditMethod.DataForm)
                return typeof(IDataFormEditorDocument);
            return typeof(IPropertyGridEditorDocument);
        }

        /// <summary>
        /// Конструктор.
        /// </summary>
        public EditableObject(object dataObject, Type editorInterfaceType)
        {
            // The data object is stored without a null check.
            DataObject = dataObject;
            _editorInterfaceType = editorInterfaceType;
        }

        #endregion

        /// <inheritdoc cref="EditableModel.EntityName" />
        public override string EntityName { get; set; }


        /// <inheritdoc />
        protected override Type LocateEditorInterfaceType()
        {
            // Returns the type given at construction. If that type was null, the attribute lookup
            // of the base class is still skipped.
            return _editorInterfaceType;
        }

        /// <summary>
        /// Базовый объект данных.
        /// </summary>
        public object DataObject { get; }

        /// <summary>
        /// Ширина столбца подписей в <see cref="DataForm"/>.
        /// </summary>
        public GridLength? LabelColumnWidth { get; set; }

        /// <inheritdoc cref="EditableModel.SaveToBackup" />
        public override void SaveToBackup()
        {
        }

        /// <inheritdoc cref="EditableModel.RestoreFromBackup" />
        public override void RestoreFromBackup()
        {
        }
        #endregion
    }
}
