/*
 * Defines a dialog document that edits an IEditableModel and exposes its EditorMode, caption and
 * data. Its edit, add and show calls match those of the model, but here the model is passed in
 * explicitly.
 */
using System;
using System.Threading.Tasks;

namespace AppBaseNs.Interfaces
{
    public interface IEditorDocument : IDialogDocument
    {
        EditorMode EditorMode { get; }
        string Caption { get; set; }
        IEditableModel Data { get; }

        bool EditModal(IEditableModel data, bool restoreOriginalDataWhenCancel = false, string caption = null, Func<bool> onOk = null);
        Task<bool> EditAsync(IEditableModel data, bool restoreOriginalDataWhenCancel = false, string caption = null, Func<bool> onOk = null);
        Task<bool> EditAsync(IDialogService dialogService, IEditableModel data, bool restoreOriginalDataWhenCancel = false, string caption = null, Func<bool> onOk = null);
        bool AddModal(IEditableModel data, string caption = null);
        Task<bool> AddAsync(IEditableModel data, string caption = null);
        Task<bool> AddAsync(IDialogService dialogService, IEditableModel data, string caption = null);
        /// <summary>
        /// ShowModal and ShowAsync take an explicit EditorMode, while the signatures of the edit
        /// and add variants have none.
        /// </summary>
        bool ShowModal(EditorMode mode, IEditableModel data, bool restoreOriginalDataWhenCancel = false, string caption = null, Func<bool> onOk = null);
        Task<bool> ShowAsync(IDialogService dialogService, EditorMode mode, IEditableModel data, bool restoreOriginalDataWhenCancel = false, string caption = null, Func<bool> onOk = null);
    }
}
