/*
 * Dialog wrapper as the shown document sees it: caption, resize mode, OK callback and options. The
 * internal extension adds a memory context and Close, whose flags say whether the system UI called
 * it or the window is already closed.
 */
using System;
using System.Windows;

namespace AppBaseNs.Interfaces
{
    public interface IDialogProxy
    {
        IDocument Document { get; }
        string Caption { get; set; }
        ResizeMode ResizeMode { get; set; }
        Func<bool> OnOk { get; }
        DialogOptions DialogOptions { get; }
    }

    internal interface IDialogProxyInternal : IDialogProxy
    {
        object? MemContext { get; set; }

        bool OverrideDocumentTryClose(bool dialogResult);
        void Close(bool dialogResult, bool calledBySystemUi = false, bool windowIsClosed = false);
    }
}
