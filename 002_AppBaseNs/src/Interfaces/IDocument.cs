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
        KeyInput = (1 << 2),
        DisplayReadAndChange = (1 << 3),
        SingleMainDocId = (1 << 4),
        Need = Use,
        Simple = (1 << 5),
        WidgetAllowedDocIdChange = (1 << 6),
        AcceptNonNullKeyValue = (1 << 7),
        SelectableAppDefaultsAvailable = (1 << 8),
        Init = (1 << 9),
        Single = SingleMainDocId,
        ShowDocIdInParams = (1 << 10),
        PinningLocker = (1 << 11),
        PickFromList = (1 << 12),
    }
    [Flags]
    public enum DocumentCustomizationPoint { Loader = 1, Factory = 2, IsUiBlocked = 4,
        Loaded = (1 << 3),
        Blocking = IsUiBlocked,
    }

    public enum ExecutionContextType { CurrentThread, ThreadPool,
        Document = 2,
        List = 3,
        Default = CurrentThread,
        UiThread = 4,
    }
}
