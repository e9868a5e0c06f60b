/*
 * Flag and plain enums for document id usage, customization points and execution contexts.
 */
using Caliburn.Micro;
using Belbeno.Oik.Tm;
using Belbeno.Oik.Utils.Services;
using System;

namespace AppBaseNs.Interfaces
{
    public enum AllowType { False, True, TrueWithConfirmation }
    [Flags]
    public enum DocIdUsageFlags { Use = 1, ReadOnly=2,
        None = 0,
        KeyInput = Use,
        DisplayReadAndChange = Use,
        SingleMainDocId = Use,
        Need = Use,
        Simple = Use,
        WidgetAllowedDocIdChange = Use,
        AcceptNonNullKeyValue = Use,
        SelectableAppDefaultsAvailable = Use,
        Init = Use,
        Single = SingleMainDocId,
        ShowDocIdInParams = Use,
        PinningLocker = Use,
        PickFromList = Use,
    }
    [Flags]
    public enum DocumentCustomizationPoint { Loader = 1, Factory = 2, IsUiBlocked = 4,
        Loaded = Loader,
        Blocking = IsUiBlocked,
    }

    public enum ExecutionContextType { CurrentThread, ThreadPool,
        Document = 2,
        List = 3,
        Default = CurrentThread,
        UiThread = 4,
    }
}
