/*
 * Context passed to a dialog, with its document, a caption and an OnOk check returning bool. The
 * internal extension adds a memory object and closing with a dialog result.
 */
using System;

namespace AppBaseNs.Interfaces
{
    public interface IDialogContext
    {
        IDocument Document { get; }

        string Caption { get; set; }

        Func<bool> OnOk { get; }
    }

    internal interface IDialogContextInternal : IDialogContext
    {
        object MemContext { get; set; }

        void Close(bool dialogResult);
        bool OverrideTryClose(bool dialogResult);
    }
}
