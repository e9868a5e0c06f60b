/*
 * Defines a data object that can be edited or added through an editor dialog. This works modally
 * with a bool result, or asynchronously, and optionally through a dialog service the caller
 * supplies. The object carries the dialog's placement, options, size and button captions. It also
 * creates typed editors through CreateEditor. It has hooks that take the editor before showing, on
 * OK, and after showing with the dialog result, plus a pair of methods to save and restore a
 * backup.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;

namespace AppBaseNs.Interfaces
{
    public interface IEditableModel : IChild, INotifyPropertyChangedEx
    {
        string EntityName { get; }
        DialogPlace DialogPlace { get; set; }
        DialogOptions DialogOptions { get; set; }
        double DialogHeight { get; set; }
        double DialogWidth { get; set; }
        string OkButtonContent { get; set; }
        string CancelButtonContent { get; set; }

        string GetInputLabel();

        bool EditModal(
            bool restoreOriginalDataWhenCancel = false, string caption = null,
            Func<bool> onOk = null);

        Task<bool> EditAsync(bool restoreOriginalDataWhenCancel = false, string caption = null,
            Func<bool> onOk = null);

        Task<bool> EditAsync(IDialogService dialogService,
            bool restoreOriginalDataWhenCancel = false, string caption = null, Func<bool> onOk = null);

        bool AddModal(string caption = null);
        Task<bool> AddAsync(string caption = null);
        Task<bool> AddAsync(IDialogService dialogService, string caption = null);

        bool ShowEditorModal(EditorMode mode, bool restoreOriginalDataWhenCancel = false,
            string caption = null);

        Task<bool> ShowEditorAsync(IDialogService dialogService, EditorMode mode,
            bool restoreOriginalDataWhenCancel = false, string caption = null);

        /// <summary>
        /// CreateEditor is limited to reference types that implement IEditorDocument.
        /// </summary>
        T CreateEditor<T>() where T : class, IEditorDocument;

        void OnShowBefore(IEditorDocument editor);
        void SaveToBackup();
        bool OnOk(IEditorDocument editor);
        void RestoreFromBackup();
        void OnShowAfter(IEditorDocument editor, bool dialogResult);
    }
}
