using Caliburn.Micro;
using Belbeno.Oik.Tm;
using Belbeno.Oik.Utils.Services;
using System;

namespace AppBaseNs.Interfaces
{
    public enum AllowType { False, True, TrueWithConfirmation }
    [Flags]
    public enum DocIdUsageFlags { Use = 1, ReadOnly=2 }
    [Flags]
    public enum DocumentCustomizationPoint { Loader = 1, Factory = 2, IsUiBlocked = 4 }

    public enum ExecutionContextType { CurrentThread, ThreadPool }
}
