/*
 * Drives a model editor shown as a dialog, in either a blocking modal form or an awaitable form.
 * Both paths run the same steps in order. First they assign the mode and data, and sizes, button
 * texts and child screens are applied from the data. Then the data is backed up if requested, the
 * before-show hooks run, and the dialog opens with a caption chosen from several sources. OK
 * passes through child screens, the data and an optional callback. After closing, the hooks run, a
 * cancelled edit is restored, and the data is notified last.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Dialogs;
using System.ComponentModel.Composition;

namespace AppBaseNs.Ui.Editors;

public abstract partial class EditorBase : DialogBase, IEditorDocument
{
    /// <summary>
    /// Empty constructor; setup that needs the base is done in OnBaseCreated overrides.
    /// </summary>
    protected EditorBase()
    {}

    protected virtual string BuildCaption(EditorMode mode, IEditableModel data)
    {
        return null;
    }

    public override DialogOptions GetDialogOptions()
    {
        // Options carried by the assigned data win. Before any data is assigned, the dialog base's
        // options are used.
        return Data?.DialogOptions ?? base.GetDialogOptions();
    }

    /// <summary>The view last attached; derived editors keep it typed.</summary>
    protected object View { get; private set; }

    protected override void OnViewAttached(object view, object context)
    {
        View = view;
        base.OnViewAttached(view, context);
    }

    #region Internals

    public EditorMode EditorMode { get; private set; }

    /// <summary>
    /// Only the View mode counts as read-only; Add and Edit are both editable.
    /// </summary>
    public bool IsReadOnly => EditorMode == EditorMode.View;

    public string Caption { get; set; }

    public bool RestoreOriginalDataWhenCancel { get; private set; }

    public IEditableModel Data { get; private set; }

    #endregion

    #region Edit

    public bool EditModal(IEditableModel data, bool restoreOriginalDataWhenCancel = false, string caption = null, Func<bool> onOk = null)
    {
        return ShowModal(EditorMode.Edit, data, restoreOriginalDataWhenCancel, caption, onOk);
    }

    public Task<bool> EditAsync(IEditableModel data, bool restoreOriginalDataWhenCancel = false, string caption = null, Func<bool> onOk = null)
    {
        // A null dialog service lets ShowAsync pick one from the data.
        return EditAsync(null, data, restoreOriginalDataWhenCancel, caption, onOk);
    }

    public Task<bool> EditAsync(IDialogService dialogService, IEditableModel data, bool restoreOriginalDataWhenCancel = false, string caption = null, Func<bool> onOk = null)
    {
        return ShowAsync(dialogService, EditorMode.Edit, data, restoreOriginalDataWhenCancel, caption, onOk);
    }

    #endregion

    #region Add

    public bool AddModal(IEditableModel data, string caption = null)
    {
        // Adding never backs up or restores the data, and it has no OK callback.
        return ShowModal(EditorMode.Add, data, false, caption, null);
    }

    public Task<bool> AddAsync(IEditableModel data, string caption = null)
    {
        return AddAsync(null, data, caption);
    }

    public Task<bool> AddAsync(IDialogService dialogService, IEditableModel data, string caption = null)
    {
        return ShowAsync(dialogService, EditorMode.Add, data, false, caption);
    }

    #endregion

    #region Show

    public bool ShowModal(EditorMode mode, IEditableModel data, bool restoreOriginalDataWhenCancel = false, string caption = null, Func<bool> onOk = null)
    {
        // Unlike ShowAsync, the blocking path always uses the window modal service.
        var modalService = Infrastructure.WindowModalService;

        EditorMode = mode;
        Data = data;
        // This must follow the Data assignment, because OnDataAssigned reads sizes, button texts
        // and child screens from Data.
        OnDataAssigned();

        RestoreOriginalDataWhenCancel = restoreOriginalDataWhenCancel;

        data.OnShowBefore(this);

        if (restoreOriginalDataWhenCancel)
        {
            // The backup is taken after data.OnShowBefore, so changes made in that hook are kept
            // on cancel.
            data.SaveToBackup();
        }

        OnShowBefore();
        ChildScreensShowBefore();

        var dialogResult = false;

        modalService.ShowModal<EditorBase>(this,
            (dr, editor) => dialogResult = dr,
            proxy =>
            {
                // The first non-null value wins. For example, with no argument and no Caption set,
                // the default BuildCaption returns null, so the data's EntityName is used.
                proxy.Caption = caption ?? Caption ?? BuildCaption(mode, data) ?? data.EntityName;

                OnPrepareDialog(proxy);
            },
            () => OnOkInternal(onOk));

        // The editor and child screens see the result before a cancelled edit is restored.
        OnShowAfter(dialogResult);
        ChildScreensShowAfter(dialogResult);

        if (restoreOriginalDataWhenCancel && !dialogResult)
        {
            data.RestoreFromBackup();
        }

        // The data is notified last, after any restore, so it sees its final state.
        data.OnShowAfter(this, dialogResult);

        return dialogResult;
    }

    public async Task<bool> ShowAsync(IDialogService dialogService, EditorMode mode, IEditableModel data, bool restoreOriginalDataWhenCancel = false, string caption = null, Func<bool> onOk = null)
    {
        // A service is looked up from the data's DialogPlace only outside modal mode. If none is
        // found, or in modal mode, the window modal service is used.
        if (dialogService == null && !Infrastructure.IsModalMode)
        {
            dialogService = CoreUtils.GetRelevantDialogService(data, data.DialogPlace);
        }

        dialogService ??= Infrastructure.WindowModalService;

        EditorMode = mode;
        Data = data;
        OnDataAssigned();

        RestoreOriginalDataWhenCancel = restoreOriginalDataWhenCancel;

        data.OnShowBefore(this);

        if (restoreOriginalDataWhenCancel)
        {
            data.SaveToBackup();
        }

        OnShowBefore();
        ChildScreensShowBefore();

        var dialogResult = await
            dialogService.ShowAsync(this,
                proxy =>
                {
                    proxy.Caption = caption ?? Caption ?? BuildCaption(mode, data) ?? data.EntityName;

                    OnPrepareDialog(proxy);
                },
                () => OnOkInternal(onOk)
            );

        OnShowAfter(dialogResult);
        ChildScreensShowAfter(dialogResult);

        if (restoreOriginalDataWhenCancel && !dialogResult)
        {
            data.RestoreFromBackup();
        }

        data.OnShowAfter(this, dialogResult);

        return dialogResult;
    }

    protected virtual void OnDataAssigned()
    {
        // NaN means the data sets no size, so the editor keeps its current Height or Width.
        if (!double.IsNaN(Data.DialogHeight))
        {
            Height = Data.DialogHeight;
        }

        if (!double.IsNaN(Data.DialogWidth))
        {
            Width = Data.DialogWidth;
        }

        if (Data.OkButtonContent != null)
        {
            OkButtonContent = Data.OkButtonContent;
        }

        if (Data.CancelButtonContent != null)
        {
            CancelButtonContent = Data.CancelButtonContent;
        }

        if (Data.GetInputLabel() != null)
        {
            // The input label, when present, becomes the dialog content.
            Content = Data.GetInputLabel();
        }

        // Clearing first keeps child screens from piling up when one editor instance is shown
        // again with new data.
        ChildScreens.Clear();
        RegisterChildScreens();
    }

    /// <summary>Creates the inner screens over the assigned Data.</summary>
    protected virtual void RegisterChildScreens()
    { }

    /// <summary>The inner screen is activated and deactivated with this editor.</summary>
    protected void RegisterChildScreen(Caliburn.Micro.Screen screen)
    {
        screen.Parent = this;
        // ConductWith ties the child's activation and deactivation to this editor.
        screen.ConductWith(this);
        AddChildScreen(screen);
    }

    protected virtual void OnPrepareDialog(IDialogProxy dialogProxy)
    { }

    /// <summary>Runs once the data is assigned and backed up, before the dialog shows.</summary>
    protected virtual void OnShowBefore()
    { }

    /// <summary>Runs when the dialog has closed, before a cancelled edit is restored.</summary>
    protected virtual void OnShowAfter(bool dialogResult)
    { }

    private bool OnOkInternal(Func<bool> customOnOk)
    {
        // The steps short-circuit in order: child screens, then the data's own OnOk, then the
        // caller's callback. A false from any of them yields false and skips the rest.
        if (!ChildScreensOk() || !OnOkProtected())
        {
            return false;
        }
         
        // A missing callback counts as approval.
        return customOnOk == null || customOnOk();
    }

    protected virtual bool OnOkProtected()
    {
        // The OK check is delegated to the data object, which gets the editor as context.
        return Data.OnOk(this);
    }

    #endregion
}
