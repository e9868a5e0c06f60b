using AppBaseNs.Interfaces;
using Caliburn.Micro;
using Belbeno.Oik.Utils;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Tin.Core;

namespace AppBaseNs.DataPresentation
{
    /// <summary>
    /// Модель визуализации данных. Обертка, даюшая доступ к <seealso cref="ContentControl"/> в стиле MVVM.
    /// </summary>
    public abstract class EditableModel : ModelBase, IEditableModel, IDataErrorInfo
    {
        /// <summary>
        /// Родительский объект. Используется для <seealso cref="IChild"/> interface.
        /// </summary>
        public object Parent { get; set; }

        /// <summary>
        /// Наименование типа редактируемого объекта.
        /// </summary>
        public virtual string EntityName { get => null; set { } }

        /// <summary>
        /// Enables placing dialog into your view using approriate &lt;ContentControl.../>
        /// </summary>
        public DialogPlace DialogPlace { get; set; }

        /// <summary>
        /// (Readonly) Gets user choice of how DialogPlace should be shown.
        /// </summary>
        public DialogOptions DialogOptions { get; set; }

        /// <summary>
        /// Custom OK button text (null = use default).
        /// </summary>
        public string OkButtonContent { get; set; }

        /// <summary>
        /// Custom Cancel button text (null = use default).
        /// </summary>
        public string CancelButtonContent { get; set; }

        /// <summary>
        /// Получение текста подписи поля ввода.
        /// </summary>
        public virtual string GetInputLabel()
        {
            // A null label leaves the input caption to the editor.
            return null;
        }

        /// <summary>
        /// Gets or sets DialogHeight in dxDialogResizeGrip scenario. If DialogHeight is double.NaN then initial size will be calculated...
        /// </summary>
        /// <value>The height of the dialog.</value>
        public double DialogHeight { get; set; } = double.NaN;

        /// <summary>
        /// Gets or sets DialogWidth in dxDialogResizeGrip scenario. If DialogWidth is double.NaN then initial size will be calculated...
        /// </summary>
        public double DialogWidth { get; set; } = double.NaN;

        /// <summary>
        /// Конструктор.
        /// </summary>
        protected EditableModel()
        {
            // InitDialogOptions is virtual and runs from this constructor, before any derived
            // constructor body. Overrides must not read fields that a derived constructor sets,
            // because those fields still hold their defaults here.
            InitDialogOptions();
        }

        /// <summary>
        /// Инициализация <see cref="DialogOptions"/>.
        /// </summary>
        protected virtual void InitDialogOptions()
        {
            // Models that don't override InitDialogOptions open their dialogs with
            // DialogOptions.Default.
            DialogOptions = DialogOptions.Default;
        }

        #region Модальное редактирование

        #region Синхронные обертки

        /// <inheritdoc cref="IEditableModel.EditModal"/>
        public bool EditModal(bool restoreOriginalDataWhenCancel = false, string caption = null,
            Func<bool> onOk = null)
        {
            // Every call resolves a new editor through CreateEditor. Editors are never cached on
            // the model, so no state carries over between two dialogs.
            var editor = CreateEditor();
            return editor.EditModal(this, restoreOriginalDataWhenCancel, caption, onOk);
        }

        /// <inheritdoc cref="IEditableModel.AddModal"/>
        public bool AddModal(string caption = null)
        {
            var editor = CreateEditor();
            return editor.AddModal(this, caption);
        }

        /// <inheritdoc cref="IEditableModel.ShowEditorModal"/>
        public bool ShowEditorModal(EditorMode mode, bool restoreOriginalDataWhenCancel = false, string caption = null)
        {
            var editor = CreateEditor();
            return editor.ShowModal(mode, this, restoreOriginalDataWhenCancel, caption);
        }

        #endregion

        #region Асинхронные обертки.

        /// <inheritdoc cref="IEditableModel.EditAsync"/>
        public Task<bool> EditAsync(bool restoreOriginalDataWhenCancel = false, string caption = null,
            Func<bool> onOk = null)
        {
            return EditAsync(null, restoreOriginalDataWhenCancel, caption, onOk);
        }

        /// <inheritdoc cref="IEditableModel.EditAsync"/>
        public Task<bool> EditAsync(IDialogService dialogService, bool restoreOriginalDataWhenCancel = false,
            string caption = null, Func<bool> onOk = null)
        {
            var editor = CreateEditor();
            return editor.EditAsync(dialogService, this, restoreOriginalDataWhenCancel, caption, onOk);
        }

        /// <inheritdoc cref="IEditableModel.AddAsync"/>
        public Task<bool> AddAsync(string caption = null)
        {
            return AddAsync(null, caption);
        }

        /// <inheritdoc cref="IEditableModel.AddAsync"/>
        public Task<bool> AddAsync(IDialogService dialogService, string caption = null)
        {
            var editor = CreateEditor();
            return editor.AddAsync(dialogService, this, caption);
        }

        /// <inheritdoc cref="IEditableModel.ShowEditorAsync"/>
        public Task<bool> ShowEditorAsync(IDialogService dialogService, EditorMode mode,
            bool restoreOriginalDataWhenCancel = false, string caption = null)
        {
            var editor = CreateEditor();
            return editor.ShowAsync(dialogService, mode, this, restoreOriginalDataWhenCancel, caption);
        }

        #endregion

        #endregion Модальное редактирование

        #region Редактор

        /// <summary>
        /// Создание объекта редактирования данных.
        /// </summary>
        public T CreateEditor<T>() where T : class, IEditorDocument
        {
            // Throws when the resolved editor does not implement T. It also throws when the editor
            // is null, because the type pattern never matches null.
            if (CreateEditor() is T res)
                return res;
            throw new BelbenoException();
        }

        /// <inheritdoc />
        public IEditorDocument CreateEditor()
        {
            var editorType = LocateEditorInterfaceType();
            // The interface type is resolved from the IoC container with a null key. The cast
            // throws if the registered instance does not implement IEditorDocument.
            return (IEditorDocument)IoC.GetInstance(editorType, null);
        }

        /// <summary>
        /// Locates editor's interface type, using - preferably - the attribute <see cref="EditorInterfaceTypeAttribute"/>
        /// attached to this object's class.
        /// </summary>
        /// <returns>Editor's interface type.</returns>
        protected virtual Type LocateEditorInterfaceType()
        {
            // Attributes with a null InterfaceType are skipped, and the first one that names a
            // type wins. The method returns null when no attribute names a type.
            var attribute = GetType().GetAttributes<EditorInterfaceTypeAttribute>(true).FirstOrDefault(it => it.InterfaceType != null);
            return attribute?.InterfaceType;
        }

        #endregion

        #region IsEditorDocument

        /// <summary>
        /// Правила открытия модели данных в редакторе. Вызывается при отображении контрола.
        /// </summary>
        /// <param name="editor">Редактирующий документ</param>
        public virtual void OnShowBefore(IEditorDocument editor)
        {

        }

        /// <summary>
        /// Сохранение редактируемых данных в резервной копии.
        /// </summary>
        public virtual void SaveToBackup()
        {
        }

        /// <summary>
        /// Действие при подтверждении ввода в документе.
        /// </summary>
        /// <param name="editor">Редактирующий документ</param>
        public virtual bool OnOk(IEditorDocument editor)
        {
            // By default confirmation is always accepted. Derived models override this to run
            // checks before the dialog closes with OK.
            return true;
        }

        /// <summary>
        /// Восстановление редактируемых данных из резервной копии.
        /// </summary>
        public virtual void RestoreFromBackup()
        {
        }

        /// <summary>
        /// Метод, вызывающийся при закрытии документа.
        /// </summary>
        public virtual void OnShowAfter(IEditorDocument editor, bool dialogResult)
        {
        }

        #endregion

        #region IDataErrorInfo

        /// <summary>
        /// WPF binding validation queries this indexer per property. A null result from GetError
        /// means the property has no error.
        /// </summary>
        string IDataErrorInfo.this[string columnName] => GetError(columnName);

        /// <summary>
        /// The object-level error is always null, so errors are reported only per property through
        /// GetError.
        /// </summary>
        string IDataErrorInfo.Error => null;

        /// <inheritdoc cref="IEditorDocument.GetError"/>
        protected virtual string GetError(string propertyName)
        {
            // With no override, every property is reported as valid.
            return null;
        }

        #endregion
    }
}
