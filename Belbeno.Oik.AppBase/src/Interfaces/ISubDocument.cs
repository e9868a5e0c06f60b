/*
 * Overlay change modes and application stages; Dummy = 4 comes right after Release = 3.
 */
using System.Windows;

namespace AppBaseNs.Interfaces
{
    public enum ChangeOverlays { None, Clear, Custom }
    public enum AppStage { Dev, Alpha, Beta, Release,
        Dummy = 4,
    }
}
