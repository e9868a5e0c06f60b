/*
 * Dialog service that reports how many dialogs are open and can close them all, in addition to
 * awaitable and callback-based Show calls.
 */
namespace AppBaseNs.Interfaces;

public interface ILocalUnmodalService : IDialogService
{
    int DialogCount { get; }

    void CloseDialogs ();

    // Возвращает:
    //   true, если пользователь после диалога может выполнить Выполнение действия;
    //   false в противном случае.
    Task<bool> ShowAsync
    (
        bool                    clearDialogStack,
        IDocument               document,
        Object                  viewContext,
        Action<IDialogProxy>    prepareDialog,
        Func <bool>             onOk         = null
    );

    /// <summary>
    /// exitCallback gets a Boolean and the document already typed as TDoc, so no cast is needed;
    /// prepareDialog and onOk default to null.
    /// </summary>
    void Show <TDoc>
    (
                TDoc                    document,
        /*Bool valueIsFromOk/Close**/      Action<Boolean, TDoc>   exitCallback,
                Action<IDialogProxy>    prepareDialog = null,
                Func <Boolean>          onOk          = null
    )
    where TDoc : class, IDocument;

    /// <summary>
    /// Same as the overload above, with clearDialogStack added as the first argument.
    /// </summary>
    void Show <TDoc>
    (
                Boolean                 clearDialogStack,
                TDoc                    document,
        /*Bool valueIsFromOk/Close**/      Action<Boolean, TDoc>   exitCallback,
                Action<IDialogProxy>    prepareDialog = null,
                Func <Boolean>          onOk          = null
    )
    where TDoc : class, IDocument;
}
