namespace AppBaseNs.Interfaces
{
    /// <summary>Shows a document as a modal dialog over a workspace or the window.</summary>
    public interface IModalService : IDialogService
    {
        Task<bool> ShowModalAsync(IDocument document, Action<IDialogContext> prepareDialog = null, Func<bool> onOk = null);
    }

    /// <summary>A document shown as a dialog; DoOk and DoCancel close it with that result.</summary>
    public interface IDialogDocument : IDocument
    {
        void DoOk();
        void DoCancel();
    }

    /// <summary>A dialog asking the user for one value.</summary>
    public interface IPromptDialog : IDialogDocument
    {
    }
}
