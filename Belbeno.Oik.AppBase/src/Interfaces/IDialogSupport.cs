/*
 * Dialog content hooks: the start of OK, an error check, exception display and a no-exit-by-OK
 * flag.
 */
using System;

namespace AppBaseNs.Interfaces
{
    public interface IDialogSupport
    {
        bool IsNoExitByOk { get; }

        void OnOkBegin();
        bool HasErrors();
        bool ShowException(Exception exception);
    }
}
